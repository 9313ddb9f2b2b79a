/*
 * Platform file and app services resolved through DependencyService. They cover local paths, the
 * first-launch and initial-screen flags, file and photo storage, printing and text measurement,
 * plus the old-database path and numeric timestamp conversion used by the data transfer.
 */
using System;
using System.IO;
using SolvoRix.Model;
using SolvoRix.View;
namespace SolvoRix.Utils
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
		bool IsFirstLauchingApp();
		void SetFirstLauching();
		void CloseApp();
		string SaveFile(string filename, byte[] imageData);
		bool DeleteFile(string path);
		
		string SavePhoto(string fileName, Stream stream, string folder);
		bool CleanFolder(string folder);

		void Print(ReceiptPrintModel printModel,PaperSizeModel selectedPaperSize);
        bool IsFileExist(string path);
		Constant.ScreenIndex GetInitScreen();
		void SetInitScreen(Constant.ScreenIndex index);
		double CaculateWidthofText(string text, int textSize);
        string GetPathOldDb();
        DateTime StringToDateTime(long date);



	}
}
