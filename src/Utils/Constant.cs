/*
 * Holds shared values for the app: the API key, screen and image enums, preference keys, default
 * JSON strings, tag names, messaging keys, user messages, colors, image file names and server URL
 * templates. Url.URL is the only settable member. Every other Url member is recomputed from it on
 * each read, so changing the base moves all endpoints together. The URL templates use numbered
 * placeholders that callers fill with string.Format. Wherever a key appears, it is {0}.
 */
namespace SolvoRix.Utils
{
	public static class Constant
	{
        public const string KEY = "YOUR_API_KEY";

		public enum ImageType
		{
			Receipts,
			Retailers
		}

		/// <summary>
		/// Implicit values are 0, 1 and 2 in declaration order; JSON_LIST_SCREEN's index fields 0
		/// and 1 line up with the first two.
		/// </summary>
		public enum ScreenIndex
		{
			SCREEN_LIST_RECEIPT_INDEX,
			SCREEN_SCAN_RECEIPT_INDEX,
			SCREEN_LIST_MESSAGE_INDEX
		}

		public static class DATA_KEY
		{
			public const string HAS_LAUCH = "has_lauch";
			public const string SCREEN_INIT = "screen_init";
		}

		public static class JsonString
		{
			/// <summary>
			/// Same shape as ConvertTag's output, with both flags false.
			/// </summary>
			public const string JSON_TAG_DEFAULT = "{\n" +
		"  \"tags\": [\n" +
		"    {\"key\": \"Business\", \"value\": false},\n" +
		"    {\"key\": \"Personal\", \"value\": false}\n" +
		"  ]\n" +
		"}";
			/// <summary>
			/// Lists only the first two screens; no entry carries index 2.
			/// </summary>
			public const string JSON_LIST_SCREEN = "[{\"screen_name\": \"Receipt List Screen\", \"is_first_start\": false, \"index\":0},{\"screen_name\": \"Scan Receipt Screen\",\"is_first_start\":false, \"index\":1}]";
		}

		public static class Name
		{
			/// <summary>
			/// Equal to the literal dictionary keys that TransferDataBusiness builds and ConvertTag
			/// writes.
			/// </summary>
			public const string BUSINESS = "Business";
			public const string PERSONAL = "Personal";
		}

		public static class ARMessagingCenter
		{
			/// <summary>
			/// Senders and subscribers match on these string values, not on the constant names, so
			/// the values are what they must share.
			/// </summary>
			public const string DOWNLOAD = "download";
			public const string SCANQRCODE = "ScanQRCode";
			public const string TURNOFFSCAN = "TurnOffScan";
			public const string SCANQRCODESUCCESS = "ScanQRCodeSuccess";
			public const string SCANQRCODEFAIL = "ScanQRCodeFail";
			public const string VERYFYBEACON = "VerifyBeacon";
			public const string UNREADEMESSAGE = "MessageUnread";
			public const string OPENSCANSCREEN = "OpenScanScreen";
			public const string OPENSHARE = "OpenShare";
			public const string FILTER = "Filter";
			public const string FINISHPRINT = "FinishPrint";
			public const string FEEDBACK = "feedback";
			public const string RELOADRECEIPLIST = "reloadreceiptlist";
			public const string DELETERECEIPT = "Delete Receipt";
			public const string ONSTART = "onstart";
			public const string ONSLEEP = "onsleep";
            public const string SCANQRBACKBUTTON = "scanqrbackbutton";
            public const string SETSCANON = "setscanon";
            public const string SETSCANOFF = "setscanoff";
            public const string CHECKMESSAGE = "checkmessage";
            public const string REFESHMESSAGE = "refeshkmessage";
            public const string CHECKBACKURL = "checkbackurl";
            public const string REFESHBACKURL = "refeshkbackurl";


		}

		public static class ARMessageId
		{
			public const string MESSAGEQRCODE = "ScannedBarcode";
		}
		public static class Message
		{
			public const string MESS_AR0001 = "Frame the QR code\n to get the receipt";
			public const string MESS_AR0002 = "Please wait ...";
			public const string MESS_AR0003 = "No receipts found for given filter";
			public const string MESS_AR0004 = "NO SAVED\n RECEIPTS";
			public const string MESS_AR0007 = "Sorry, we can't reach the server. Please check your internet connection or try again later.";
			public const string MESS_AR0008 = "Invalid QR Code. Please scan a valid QR Code";
			public const string MESS_AR0009 = "This receipt has already been saved.";
			public const string MESS_AR0010 = "Invalid Receipts";
		}

		public static class ColorHex
		{
            public const string NAVIGATION_BAR_COLOR = "#327eba";
			/// <summary>
			/// Both this name and BLUE_LIGHT hold the same value.
			/// </summary>
			public const string TEXT_CELL_COLOR_BLUE = "#1c75bc";
			public const string BLUE_LIGHT = "#1c75bc";
		}

		public static class ImageName
		{
			public const string EXTENTION = ".png";
			/// <summary>
			/// A disabled icon name is the enabled name with this suffix before the extension. For
			/// example, ic_tabbar_receipts plus _gray plus .png gives RECEIPTSLISTDISABLE.
			/// </summary>
			public const string DISABLE = "_gray";
			public const string RECEIPTSLISTENABLE = "ic_tabbar_receipts.png";
			public const string RECEIPTSLISTDISABLE = "ic_tabbar_receipts_gray.png";
			public const string SCANRECEIPTSENABLE = "ic_tabbar_QR_scan.png";
			public const string SCANRECEIPTSDISABLE = "ic_tabbar_QR_scan_gray.png";
            public const string MESSAGESENABLE = "ic_tabbar_message.png";
			public const string MESSAGESDISABLE = "ic_tabbar_message_gray.png";
			public const string PLACE_HOLDER = "retailer_placeholder.png";
		}

		public static class Url
		{
            /// <summary>
            /// Settable at runtime; each template below reads it on every access.
            /// </summary>
            public static string URL { get; set; } = "https://api.receiptcloud.example/";
            /// <summary>
            /// Four placeholders; {2} and {3} are joined by a hyphen into user_name.
            /// </summary>
            public static string USER_LOGIN_URL => URL + "users/login?key={0}&user_id={1}&user_name={2}-{3}";
			public static string FEEDBACK_DEVICE_URL => URL + "devices/feedback";
			public static string RECEIPTS_DEVICE_URL => URL + "devices/receipts?key={0}&session={1}&beacon_id={2}";
			/// <summary>
			/// Placeholder order is key, session, retailer_id, device_id, receipt_id, matching what
			/// GetReceipts passes.
			/// </summary>
			public static string RECEIPTS_URL => URL + "receipts?key={0}&session={1}&retailer_id={2}&device_id={3}&receipt_id={4}";
			public static string RETAILERS_URL => URL + "retailers?key={0}&session={1}&retailer_id={2}";
			/// <summary>
			/// Carries no key; the caller escapes the code before formatting.
			/// </summary>
			public static string QRCODEDECODER_URL => URL + "receipts/qrcodedecoder?code={0}";
		}

	}
}
