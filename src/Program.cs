using System;
using System.Configuration;
using System.Windows.Forms;

namespace LecStore
{
	static class Program
	{
		/// <summary>
		/// LecStore.exe MediaName ChapterNum RecordType MediaID SavePath
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			FrmExport frm = new FrmExport(args[0], int.Parse(args[1]), args[2]);
			frm.MediaId = int.Parse(args[3]);
			frm.SavePath = args[4];
			frm.m_dataSvr = new Miredex.DataSvr.DataSvr(ConfigurationManager.ConnectionStrings["LecStore"].ConnectionString);
			// 先建窗口：Mono 在建窗口时就触发 Load，那时 InvokeRequired 还不可靠
			IntPtr handle = frm.Handle;
			// 作为对话框运行：下载中点 Cancel 关闭时 Mono 也结束其消息循环
			frm.ShowDialog();
		}
	}
}
