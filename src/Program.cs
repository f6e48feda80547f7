/*
 * Handles command-line switches and exits early if one matches; otherwise it calls
 * FileAssociation.Associate with an empty first argument and the executable path, then opens
 * MainForm with the same arguments.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FirmwareApp
{
	static class Program
	{
		/// <summary>
		/// Главная точка входа для приложения.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// A recognised switch ends the program here, before association and any window setup.
			if (MakeCmd(args)) return;
			FileAssociation.Associate("", Application.ExecutablePath);
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
 			Application.Run(new MainForm(args));
		}
		
		/// <summary>
		/// Обработка комманд командной строки среды (0) вне оболочки программы.
		/// </summary>
		static bool MakeCmd(IEnumerable<string> args)
        {
   		    // Unknown or empty arguments are skipped, and the first recognised one returns, so "-x
   		    // -r" still runs removal.
   		    foreach (string key in args)
   	        if (!string.IsNullOrEmpty(key)){
	   			 switch (key) {
	   			     case "-r": 
	   			     case "-remove": FileAssociation.Remove();
				return true;
						 
				     // The forced variant calls Remove before RemoveAll.
				     case "-rf": 
				     case "-removeforce": FileAssociation.Remove();
				         			FileAssociation.RemoveAll();
				return true;
						 
				     case "-help":
				     case "-h":
				     case "?": MessageBox.Show(
						   "-help/-h/? - отображает текущую справку\n" +
						   "-remove/-r - удаляются записи из реестра\n" +
						   "-removeforce/-rf - удаляются все записи из реестра\n");
				return true;
				}
			}
		// Reached when args is empty or nothing matches.
		return false;	
        }
	}
}
