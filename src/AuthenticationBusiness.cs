/*
 * Business layer that joins server calls to the local SQLite store. The constructor opens one
 * connection to SolvoRix.db3 in the IFileHelper local folder, and every data method reuses it
 * through a fresh repository object. CreateTableNew has to run before the data methods on a new
 * database, since queries on missing tables fail. UserLogin fetches the user from the server and
 * caches it locally, and GetFeedback posts an answer and returns the server's reply.
 */
using SolvoRix.Model;
using SolvoRix.Utils;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolvoRix
{
    ///<Summary>
    /// AuthenticationBusiness
    ///</Summary>
    public class AuthenticationBusiness : ARBaseBusiness
    {
        /// <summary>
        /// Held for the object's lifetime and shared by all repository calls, and this class never
        /// closes it.
        /// </summary>
        private readonly SQLiteConnection sqlConnection;
        private ARSQLiteClientInterface sqlClient;

        ///<Summary>
        /// AuthenticationBusiness
        ///</Summary>
        public AuthenticationBusiness()
        {
            // Model Layer
            sqlClient = new ARSQLiteClientImpl();
            sqlConnection = sqlClient.GetConnection(DependencyService.Get<IFileHelper>().GetLocalFilePath("SolvoRix.db3"));
        }

        ///<Summary>
        /// CreateTableNew
        ///</Summary>
        public void CreateTableNew()
        {
            sqlClient.CreateTable(sqlConnection);
        }

        ///<Summary>
        /// UserLogin
        ///</Summary>
        public async Task<User> UserLogin()
        {
            var restService = new ARHttpService<User>();
            var device = Plugin.DeviceInfo.CrossDeviceInfo.Current;
            // Fills the login URL's format slots 0 to 3 with the app key, then the device id,
            // model and version.
            var url = string.Format(Constant.Url.USER_LOGIN_URL, "YOUR_APP_KEY", device.Id, device.Model, device.Version);

            var user = await restService.GetData(url);

            // GetData yields null on any request, status or parse failure, so null here means
            // login failed.
            if (user != null)
            {
                var userEntity = GetUserData(user.UuId);
                // Only an unknown UuId is inserted. An existing row is left as it was, while the
                // caller still gets the fresh server values.
                if (userEntity == null)
                {
                    SaveUserData(new UserEntity { NewUser = user.NewUser, Session = user.Session, Expiration = user.Expiration, UuId = user.UuId });
                }

                return user;
            }
            else
            {
                return null;
            }
        }

        // User

        ///<Summary>
        /// SaveUserData
        ///</Summary>
        ///<Param name='userEntity'></Param>
        ///<Returns>int</Returns>
        public int SaveUserData(UserEntity userEntity)
        {
            // A new repository per call works because the repository holds no fields. SaveUserData
            // throws if the UuId is already stored.
            ARUserInterface data = new ARUserImpl();
            return data.Save(sqlConnection, userEntity);
        }

        ///<Summary>
        /// GetUserData
        ///</Summary>
        ///<Param name='id'></Param>
        ///<Returns>UserEntity</Returns>
        public UserEntity GetUserData(string id)
        {
            ARUserInterface data = new ARUserImpl();
            // Returns null when no user with this UuId is stored.
            return data.Get(sqlConnection, id);
        }

        ///<Summary>
        /// GetAllUserData
        ///</Summary>
        ///<Returns>IEnumerator<UserEntity></Returns>
        public IEnumerator<UserEntity> GetAllUserData()
        {
            ARUserInterface data = new ARUserImpl();
            return data.GetAll(sqlConnection);
        }

        // Feedback

        ///<Summary>
        /// GetFeedback
        ///</Summary>
        ///<Param name='session'></Param>
        ///<Param name='deviceID'></Param>
        ///<Param name='receiptsDate'></Param>
        ///<Param name='answer'></Param>
        ///<Returns>Task<Answer></Returns>
        public async Task<Answer> GetFeedback(string session, string deviceID, string receiptsDate, string answer)
        {
            var restService = new ARHttpService<Feedback>();
            // Posted as a new item, and null is returned when the request fails or the status is
            // not a success.
            return await restService.SaveData(Constant.Url.FEEDBACK_DEVICE_URL, new Feedback
            {
                Answer = answer,
                Key = "YOUR_APP_KEY",
                Device_Id = deviceID,
                Receipt_Date = receiptsDate,
                Session = session
            }, true);
        }

        ///<Summary>
        /// SaveFeedbackData
        ///</Summary>
        ///<Param name='feedbackEntity'></Param>
        ///<Returns>int</Returns>
        public int SaveFeedbackData(FeedbackEntity feedbackEntity)
        {
            ARFeedbackInterface data = new ARFeedbackImpl();
            return data.Save(sqlConnection, feedbackEntity);
        }

        ///<Summary>
        /// GetFeedbackData
        ///</Summary>
        ///<Param name='id'></Param>
        ///<Returns>FeedbackEntity</Returns>
        public FeedbackEntity GetFeedbackData(string id)
        {
            ARFeedbackInterface data = new ARFeedbackImpl();
            // Looks up by Id and returns null when it is absent.
            return data.Get(sqlConnection, id);
        }

        ///<Summary>
        /// GetAllFeedbackData
        ///</Summary>
        ///<Returns>IEnumerator<FeedbackEntity></Returns>
        public IEnumerator<FeedbackEntity> GetAllFeedbackData()
        {
            ARFeedbackInterface data = new ARFeedbackImpl();
            return data.GetAll(sqlConnection);
        }

        // DeviceReceipts

        ///<Summary>
        /// SaveDeviceReceiptsData
        ///</Summary>
        ///<Param name='receiptsEntity'></Param>
        ///<Returns>int</Returns>
        public int SaveDeviceReceiptsData(ReceiptsEntity receiptsEntity)
        {
            // ReceiptsEntity is keyed by ReceiptId, so saving the same receipt twice throws.
            ARReceiptsInterface data = new ARReceiptsImpl();
            return data.Save(sqlConnection, receiptsEntity);
        }

        ///<Summary>
        /// GetDeviceReceiptsData
        ///</Summary>
        ///<Param name='id'></Param>
        ///<Returns>ReceiptsEntity</Returns>
        public ReceiptsEntity GetDeviceReceiptsData(string id)
        {
            ARReceiptsInterface data = new ARReceiptsImpl();
            // Returns null when no receipt with this id is stored.
            return data.Get(sqlConnection, id);
        }

        ///<Summary>
        /// GetAllDeviceReceiptsData
        ///</Summary>
        ///<Returns>IEnumerator<ReceiptsEntity></Returns>
        public IEnumerator<ReceiptsEntity> GetAllDeviceReceiptsData()
        {
            ARReceiptsInterface data = new ARReceiptsImpl();
            return data.GetAll(sqlConnection);
        }
    }
}
