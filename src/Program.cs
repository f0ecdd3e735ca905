/*
 * Opens the database and module list, then runs the main window; a failure ends the program at
 * once.
 */
using System;
using System.Windows.Forms;

namespace telberix
{
	public class Program
	{
		[STAThread]
		static void Main()
		{
			if (GlobalParam.openCommConn() != 0) return;
			Application.Run(new DlgCommInfo("与申报中心交换数据", 1));
		}
	}
}
