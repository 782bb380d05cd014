/*
 * A Metro window shows serial input text in the rtxtCOM rich text box, with buttons to save that
 * text to a file, clear it, and toggle a pause flag.
 */
using System;  
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;

namespace GARBENEX.Configure
{
    /// <summary>
    /// SerialInputData.xaml 的互動邏輯
    /// </summary>
    public partial class SerialInputData : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Public; this window only toggles it and shows the state on the button.
        /// </summary>
        public bool IsPause;//是否暫停

        public SerialInputData()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 串徑Data存檔
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog diag = new Microsoft.Win32.SaveFileDialog();
            diag.Title = "Save File";  //Title  
            diag.Filter = "File（.txt）|*.txt|All File|*.*";  //設定檔類
            // The default name carries the current time to the second, so saves in different
            // seconds get different names.
            diag.FileName = "Log_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";  //預設檔名
            bool? result = diag.ShowDialog();
            // GetValueOrDefault turns a null dialog result into false, so nothing is written on
            // cancel.
            if (result.GetValueOrDefault())
            {
                StreamWriter sw = new StreamWriter(diag.FileName);
                // Any other code locking this same window object waits while the document is read.
                lock (this)
                {
                    var text = new TextRange(rtxtCOM.Document.ContentStart, rtxtCOM.Document.ContentEnd);
                    // Paragraph breaks already come as "\r\n"; each break, "\r\n" or a lone "\n",
                    // is written as one Environment.NewLine.
                    sw.Write(text.Text.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine));
                }
                sw.Close();
            }
        }
        /// <summary>
        /// 清除串列Data
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            rtxtCOM.Document.Blocks.Clear();
        }
        /// <summary>
        /// 暫停串徑Data
        /// </summary>
        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            // The button names the next action: "Run" while paused, "Pause" while running.
            if (IsPause)
            { IsPause = false; btnPause.Content = "Pause"; }
            else { IsPause = true; btnPause.Content = "Run"; }
        }
    }
}
