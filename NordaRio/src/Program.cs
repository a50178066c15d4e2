/*
 * Starts the program by running NordaRioForm's message loop until that form closes.
 */
using System;
using System.Windows.Forms;

namespace NordaRio
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new NordaRioForm());
		}
	}
}
