/*
 * Exports one recorded media item to a local folder for offline playback. Loading the form builds
 * a list of chapter file names from the record-type letters and the chapter count, then starts a
 * background worker whose body is marshalled onto the UI thread: it downloads each file over HTTP,
 * writes config.ini, fetches the player files, writes Play.html, converts .f4v files with an
 * external tool and writes indexes.xml from the database. It then opens an RTMP connection and
 * asks the server for each stream's length one request at a time, with each reply in the static
 * callback sending the next request. A timer polls a static finished flag and, once it is set,
 * writes list.xml and releases the connection. A static cancel flag, set by closing or by the
 * Cancel button, is checked between steps and between download chunks; SavePath, MediaId and
 * m_dataSvr are read during the work, so they need to be set before the form loads.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Net;
using System.Text;
using System.Runtime.InteropServices;
using Miredex.DataSvr;
using System.Configuration;

namespace LecStore
{
	/// <summary>
	/// FrmExport 的摘要说明。
	/// </summary>
	public class FrmExport : Form
	{
		#region 自定义变量---------------------------
		#region Rtmp 任务相关的变量、类型、静态方法
		/// <summary>
		/// Rtmp连接信息
		/// </summary>
		private static IntPtr pConnectInfo = new IntPtr();

		/// <summary>
		/// Rtmp Service Constants
		/// </summary>
		public class RtmpService
		{
			public RtmpService()
			{}
			/// <summary>
			/// GET_STREAM_LENGTH2 is the name this form sends as the first CallServer parameter to
			/// ask the server for one stream's length.
			/// </summary>
			public const string CALL_SERVER = "CallServer";
			public const string CLEAR_STREAMS = "ClearStreams";
			public const string GET_STREAM_LENGTH = "GetStreamLength";
			public const string GET_STREAM_LENGTH2 = "GetStreamLength2";

		}

		/// <summary>
		/// Rtmp Control Type
		/// </summary>
		public enum RtmpControlType
		{
			/// <summary>
			/// These values reach RtmpSDK_StreamControl as plain integers across the native
			/// boundary, so their numbers must match what the native library expects.
			/// </summary>
			Disconnect		= 0,
			
			StreamSTART     = 1,
			StreamSTOP		= 2,
			StreamPAUSE		= 3,
			StreamRESUME	= 4,
			
			StreamFAST		= 5,
			StreamSLOW		= 6,
			StreamNORMAL	= 7,
			
			StreamRECORD	= 8,
			StreamLIVE		= 9,
			StreamAPPEND	= 10,
		}					
		
		/// <summary>
		/// Fms返回时Call的委托方法
		/// </summary>
		public delegate int MsgCallBackHandler(string str);

		/// <summary>
		/// Fms返回时Call的委托变量
		/// </summary>
		private MsgCallBackHandler mcbhFMS = new MsgCallBackHandler(MyCallBack);
		
		/// <summary>
		/// 接收Fms的返回消息
		/// </summary>
		private static ArrayList arrFMSMsg = new ArrayList();

		/// <summary>
		/// fms服务端地址
		/// </summary>
		private string sFMsServer = "";

		#endregion


		/// <summary>
		/// 媒体名 ：word
		/// </summary>
		private string strMediaName;
		/// <summary>
		/// 章节数量
		/// </summary>
		private int nChapterNum;
		/// <summary>
		/// 媒体文件类型（系统ini中设置的）
		/// </summary>
		private string strRecordType;

		/// <summary>
		/// Selects the rows of tRemarkAndIndexes that getIndexListByMediaId writes to indexes.xml.
		/// </summary>
		private int mediaId;

		public int MediaId
		{
			get { return mediaId; }
			set { mediaId = value; }
		}

		/// <summary>
		/// Selialization Raw  Data set
		/// </summary>
		public Miredex.DataSvr.DataSvr m_dataSvr;

		/// <summary>
		/// 媒体文件保存路径
		/// </summary>
		private string strSavePath;

		/// <summary>
		/// Every output path is built as SavePath + "\\" + name, so the folder is expected without
		/// a trailing backslash.
		/// </summary>
		public string SavePath
		{
			get { return strSavePath; }
			set { strSavePath = value; }
		}

		/// <summary>
		/// Web server 路径
		/// </summary>
		private string strWebServerPath;

		/// <summary>
		/// 需要下载的文件列表
		/// </summary>
		private static ArrayList arrNeedDwnFiles = null;

		/// <summary>
		/// Static, so it is shared by every instance. The constructor resets it, closing or the
		/// cancel caption sets it, and the worker and DownloadFile test it between steps and
		/// between chunks.
		/// </summary>
		private static bool bIsCancel = false;

		/// <summary>
		/// 用于记录日志
		/// </summary>
		static LecStore.Util.Log log = new LecStore.Util.Log("LecStore.log", "LecStore.FrmExport");

		/// <summary>
		/// Index of the next stream whose length is requested. It is public static so the static
		/// MyCallBack can advance it once per server reply.
		/// </summary>
		public static int callServerCount = 0;

		/// <summary>
		/// Set by MyCallBack when the last reply has arrived, polled by timerWriteListXml_Tick, and
		/// cleared again after WriteXml runs.
		/// </summary>
		private static bool GetStreamLenthFinished = false;
		#endregion

		#region Windows 窗体设计器生成的代码
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.ProgressBar prgUpdate;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Label 显示当前的文件序号
		/// </summary>
		private System.Windows.Forms.Label lblFiles;
		private System.Windows.Forms.Timer timerWriteListXml;
		private System.ComponentModel.BackgroundWorker bkWorkStartStore;
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// _RecordType is searched for the letters d, f, b, c and x to choose which file kinds to
		/// export. The static cancel flag is reset here because an earlier closed instance leaves
		/// it true.
		/// </summary>
		public FrmExport(string _MediaName, int _ChapterNum, string _RecordType)
		{
			strMediaName = _MediaName;
			nChapterNum = _ChapterNum;
			strRecordType = _RecordType;
			bIsCancel = false;
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmExport));
			this.lblMessage = new System.Windows.Forms.Label();
			this.prgUpdate = new System.Windows.Forms.ProgressBar();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblFiles = new System.Windows.Forms.Label();
			this.timerWriteListXml = new System.Windows.Forms.Timer(this.components);
			this.bkWorkStartStore = new System.ComponentModel.BackgroundWorker();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			resources.ApplyResources(this.lblMessage, "lblMessage");
			this.lblMessage.Name = "lblMessage";
			// 
			// prgUpdate
			// 
			resources.ApplyResources(this.prgUpdate, "prgUpdate");
			this.prgUpdate.Name = "prgUpdate";
			this.prgUpdate.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lblFiles
			// 
			resources.ApplyResources(this.lblFiles, "lblFiles");
			this.lblFiles.Name = "lblFiles";
			// 
			// timerWriteListXml
			// 
			this.timerWriteListXml.Tick += new System.EventHandler(this.timerWriteListXml_Tick);
			// 
			// bkWorkStartStore
			// 
			this.bkWorkStartStore.WorkerSupportsCancellation = true;
			this.bkWorkStartStore.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bkWorkStartStore_DoWork);
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lblFiles);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.prgUpdate);
			this.Controls.Add(this.lblMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmExport";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmExport_FormClosing);
			this.Load += new System.EventHandler(this.frmExport_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		#endregion

		#region frm Load
		/// <summary>
		/// Builds the download list, starts the worker and starts the polling timer; list.xml is
		/// written later from the timer, not from here.
		/// </summary>
		private void frmExport_Load(object sender, System.EventArgs e)
		{
			/************************************
			||     生成待下载视频文件名称列表    ||
			************************************/
			string versionNumber = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			log.WriteNoTime(" ");
			log.Write(string.Format("------ Export Start version:[{0}] at [{1}]  -------------------------",versionNumber, DateTime.Now.ToString()));
			log.WriteNoTime(" ");
			log.Write("frmExport_Load()");
			// Web Server Path from config file;
			strWebServerPath = "http://" + ConfigurationManager.AppSettings["ServerIP"] + "/_definst_/";
			// Fms Server Path from config file
            sFMsServer = "rtmp://" + ConfigurationManager.AppSettings["ServerIP"].ToString() + "/teach_app/";
			
			log.Write(string.Format("Web Server Path:{0}", strWebServerPath));
			log.Write(string.Format("FMS Server:{0}", sFMsServer));
			log.Write(string.Format("CreateDwnFiles()"));
			
			// The list is rebuilt on each load and kept static because the static MyCallBack
			// indexes it while requesting stream lengths.
			arrNeedDwnFiles = new ArrayList();
			
			bool IsVideo = false;
			bool IsForu = false;
			bool IsBlueBg = false;
			bool IsChat = false;
			bool IsNode = false;

			// Letters are tested with IndexOf, so their order and repeats do not matter; for
			// example "dx" enables the _d_ and _x_ files and nothing else.
			if (strRecordType.IndexOf("d")>-1) IsVideo = true;
			if (strRecordType.IndexOf("f")>-1) IsForu = true;
			if (strRecordType.IndexOf("b")>-1) IsBlueBg = true;
			if (strRecordType.IndexOf("c")>-1) IsChat = true;
			if (strRecordType.IndexOf("x")>-1) IsNode = true;

			string strSuffixName = LecStore.Util.CommonTools.GetSuffixName(strMediaName);
			
			log.Write(strSuffixName + "======>" + strMediaName);

			string strEach="";
			// For each chapter, the enabled kinds are added in the order d, f, b, c, x, so the
			// list is grouped by chapter and lengths are later requested in this order. If
			// nChapterNum is zero or less, the list stays empty.
			for (int i=0; i< nChapterNum; i++)
			{
				if (IsVideo)
				{
					strEach = "H" + strMediaName;
					// The chapter number is zero-padded to three digits: with media name "Lec1"
					// and suffix ".mp4", chapter 7 gives "HLec1_d_007.mp4" and chapter 42 gives
					// "HLec1_d_042.mp4". From 1000 upward no branch matches, so only "H" plus the
					// media name is added.
					if (i < 10) strEach += "_d_00" + i.ToString() + strSuffixName;
					else if (10 <= i && i < 100) strEach += "_d_0" + i.ToString() + strSuffixName;
					else if (100 <= i && i < 1000) strEach += "_d_" + i.ToString() + strSuffixName;

					arrNeedDwnFiles.Add(strEach);
				}
				if (IsForu)
				{
					strEach = "H" + strMediaName;
					if (i < 10) strEach += "_f_00" + i.ToString() + strSuffixName;
					else if (10 <= i && i < 100) strEach += "_f_0" + i.ToString() + strSuffixName;
					else if (100 <= i && i < 1000) strEach += "_f_" + i.ToString() + strSuffixName;

					arrNeedDwnFiles.Add(strEach);
				}
				if (IsBlueBg)
				{
					strEach = "H" + strMediaName;
					if (i < 10) strEach += "_b_00" + i.ToString() + strSuffixName;
					else if (10 <= i && i < 100) strEach += "_b_0" + i.ToString() + strSuffixName;
					else if (100 <= i && i < 1000) strEach += "_b_" + i.ToString() + strSuffixName;

					arrNeedDwnFiles.Add(strEach);
				}
				if (IsChat)
				{
					strEach = "H" + strMediaName;
					if (i < 10) strEach += "_c_00" + i.ToString() + strSuffixName;
					else if (10 <= i && i < 100) strEach += "_c_0" + i.ToString() + strSuffixName;
					else if (100 <= i && i < 1000) strEach += "_c_" + i.ToString() + strSuffixName;

					arrNeedDwnFiles.Add(strEach);
				}
				if (IsNode)
				{
					strEach = "H" + strMediaName;
					if (i < 10) strEach += "_x_00" + i.ToString() + strSuffixName;
					else if (10 <= i && i < 100) strEach += "_x_0" + i.ToString() + strSuffixName;
					else if (100 <= i && i < 1000) strEach += "_x_" + i.ToString() + strSuffixName;

					arrNeedDwnFiles.Add(strEach);
				}
			}
			
			for (int j=0; j<arrNeedDwnFiles.Count; j++)
			{
				log.Write(arrNeedDwnFiles[j].ToString());
			}

			/***********************************************
			|| 开始按照生成的视频文件名称列表下载视频文件   ||
			***********************************************/
			if (! bkWorkStartStore.IsBusy )
			{
				// RunWorkerAsync throws if the worker is already running, hence the IsBusy check.
				bkWorkStartStore.RunWorkerAsync();
			}
			/************************************
			||           End 生成列表             ||
			************************************/
			timerWriteListXml.Start();
		}

		#endregion
		#region 逐个下载媒体文件----------------------
		/// <summary>
		/// The Invoke call re-runs the whole body on the UI thread so it can set controls directly;
		/// the DoEvents calls in the loops keep the window and the Cancel button responsive while
		/// it runs.
		/// </summary>
		private void bkWorkStartStore_DoWork(object sender, DoWorkEventArgs e)
		{
			// 控件只能在界面线程上设置
			if (InvokeRequired) { Invoke(new DoWorkEventHandler(bkWorkStartStore_DoWork), sender, e); return; }
			log.Write("bkWorkStartStore_DoWork()");
			bool bResult = false;
			if (bIsCancel)  	return;
			int nSuccess = 0;
			// One-based counter for the "file n of total" text, which is assembled from three
			// resource strings around the two numbers.
			int nSum = 1;
			foreach (string strFileName in arrNeedDwnFiles)
			{
				string strWebFilePath = strWebServerPath + strFileName;
				string strSaveFileFath = strSavePath + "\\" + strFileName;

				lblFiles.Text = LecStore.Properties.Resources.Export_tips_1 + nSum + LecStore.Properties.Resources.Export_tips_2 + arrNeedDwnFiles.Count + LecStore.Properties.Resources.Export_tips_3;
				// A failed download is counted but does not stop the loop, so a partial set still
				// goes on to the later steps.
				bResult = DownloadFile(strWebFilePath, strSaveFileFath, prgUpdate);
				if (bResult) 	nSuccess  += 1;
				nSum++;
			}
			
			// The remaining steps run only when at least one file arrived.
			if (nSuccess == 0)
			{
				lblMessage.Text = lblMessage.Text + "\n" +  LecStore.Properties.Resources.Export_tips_4;
			}
			else
			{
				if (bIsCancel)   return;
				// 生成配置文件
				string iniPath = Application.StartupPath;
				// The ini beside the executable receives the save folder with a trailing backslash
				// appended.
				WriteINI(strSavePath + "\\", iniPath + "\\config.ini");
				log.Write(string.Format("WriteIni(),VideoSavePath:[{0}],ConfigIniPath:[{1}]",strSavePath,iniPath));
				
				if (bIsCancel)   return;
				// Cancel is disabled while each single step runs and re-enabled between steps,
				// where the cancel flag is checked.
				btnCancel.Enabled = false;
				lblMessage.Text =  LecStore.Properties.Resources.Export_tips_5;
				string strWebFilePath_Player = strWebServerPath + "MoviePlayer.exe";
				string strSaveFilePath_Player = strSavePath + "\\MoviePlayer.exe";
				bResult = DownloadFile(strWebFilePath_Player, strSaveFilePath_Player, prgUpdate);
				if (!bResult)
				{
					lblMessage.Text = lblMessage.Text + "\n" +  LecStore.Properties.Resources.Export_tips_6;
				}
				btnCancel.Enabled = true;

				if (bIsCancel)   return;
				log.Write("Make Play.html");
				btnCancel.Enabled = false;
				lblMessage.Text =  LecStore.Properties.Resources.Export_tips_7;
				// 生成播放页面
				StringBuilder sbPlay = new StringBuilder();
				// The generated page replaces its empty form element with a full-window embed
				// whose source is MoviePlayer.swf, taken from the body's objectSource attribute.
				sbPlay.Append("<html><head><script type='text/javascript'>");
				sbPlay.Append("function ObjectLoad()");
				sbPlay.Append("{");
				sbPlay.Append("   if ( objectDestination )");
				sbPlay.Append("    {");
				sbPlay.Append("      var bodyElement = objectDestination.parentElement;");
				sbPlay.Append("      if ( bodyElement.objectSource )");
				sbPlay.Append("      {");
				sbPlay.Append("       bodyElement.innerHTML = '<embed width=100% height=100% fullscreen=yes>';");
				sbPlay.Append("       bodyElement.firstChild.src = bodyElement.objectSource;");
				sbPlay.Append("       }");
				sbPlay.Append("     }");
				sbPlay.Append(" }");
				sbPlay.Append("</script></head><body objectSource='MoviePlayer.swf' onload='ObjectLoad();' leftmargin=0 topmargin=0 scroll=no> <form id='objectDestination'></form>  </body></html>");
				string sPlayFile = sbPlay.ToString();
				// 保存播放页面
				string PlayFilePath = strSavePath + "\\Play.html";
				// Passing false overwrites any existing Play.html, and the page is written as
				// UTF-8.
				StreamWriter sw_play = new StreamWriter(PlayFilePath, false, System.Text.Encoding.UTF8);
				sw_play.Write(sPlayFile);
				sw_play.Close();
				btnCancel.Enabled = true;

				// 播放器
				if (bIsCancel)   return;
				btnCancel.Enabled = false;
				lblMessage.Text =  LecStore.Properties.Resources.Export_tips_8;
				string strWebFilePath_moviePlayer = strWebServerPath + "MoviePlayer.swf";
				string strSaveFilePath_moviePlayer = strSavePath + "\\MoviePlayer.swf";
				bResult = DownloadFile(strWebFilePath_moviePlayer, strSaveFilePath_moviePlayer, prgUpdate);
				if (!bResult)
				{
					lblMessage.Text = lblMessage.Text + "\n" +  LecStore.Properties.Resources.Export_tips_9;
				}
				btnCancel.Enabled = true;
				#region 视频格式转换
				if (bIsCancel)   return;
				// Each downloaded .f4v is converted by f4vpp.exe to an .mp4 with the same base
				// name. Only bare file names are passed because the tool is run with the save
				// folder as its working directory.
				if (Directory.GetFiles(strSavePath, "*.f4v")!= null)
				{
					string[] strFiles = Directory.GetFiles(strSavePath, "*.f4v");

					if (strFiles.Length != 0)
					{
						int	intFileForTransform = 1;
						int	intFileForTransformCount = strFiles.Length;

						lblMessage.Text =  LecStore.Properties.Resources.Export_tips_10;
						// 启动转换工具
						string strUtilFile = System.IO.Path.Combine(Application.StartupPath, @"f4vpp.exe");

						// Without the tool the worker ends here with the close caption, so
						// indexes.xml and list.xml are not produced.
						if (!File.Exists(strUtilFile))
						{
							log.Write(string.Format("** [WARNING] [{0}] Cann't Find.",strUtilFile));
							lblMessage.Text = string.Format("[{0}] can't be found.", strUtilFile);
							btnCancel.Text =  LecStore.Properties.Resources.Export_tips_14;
							return ;
						}
						log.Write("Start Transform *.f4v --> mp4");
						prgUpdate.Minimum = 0;
						prgUpdate.Value = 0;
						// The progress bar advances one step per converted file; for example, 4
						// files give a maximum of 4.
						prgUpdate.Maximum = strFiles.Length;

						for (int i=0; i<strFiles.Length; i++)
						{
							string strF4vFile = strFiles[i];
							lblFiles.Text = LecStore.Properties.Resources.Export_tips_1 + intFileForTransform + LecStore.Properties.Resources.Export_tips_2 + intFileForTransformCount +  LecStore.Properties.Resources.Export_tips_3;

							string strMP4File = Path.ChangeExtension(strF4vFile, ".mp4");
							string arguments = string.Format("-i \"{0}\" -o \"{1}\"", Path.GetFileName(strF4vFile), Path.GetFileName(strMP4File));
							LecStore.Util.CommonTools.ExecuteApplication(strUtilFile, strSavePath, arguments, true);

							prgUpdate.Value += 1;

							if (bIsCancel)   return;
							Application.DoEvents();
							intFileForTransform += 1;
						}
						lblMessage.Text =  LecStore.Properties.Resources.Export_tips_11;
						Application.DoEvents();
						// 删除.f4v文件
						log.Write("delete f4v files");
						// Runs a del command in the save folder to remove every .f4v once all
						// conversions have finished.
						LecStore.Util.CommonTools.ExecuteApplication(strSavePath, @" del /f /q *.f4v ", true);
					}
				}

				// 视频格式转换--- 下载的文件检测到格式不是MP4后，转换格式
				if (Directory.GetFiles(strSavePath, "*.mp4")!= null)
				{
					string[] strFiles = Directory.GetFiles(strSavePath, "*.mp4");

					if (strFiles.Length != 0)
					{
						int	intFileForTransform = 1;
						int	intFileForTransformCount = strFiles.Length;

						lblMessage.Text =  LecStore.Properties.Resources.Export_tips_10;
						// 启动转换工具
						string strUtilFile = System.IO.Path.Combine(Application.StartupPath, @"f4vpp.exe");

						if (!File.Exists(strUtilFile))
						{
							log.Write(string.Format("** [WARNING] [{0}] Cann't Find.",strUtilFile));
							lblMessage.Text = string.Format("[{0}] can't be found.", strUtilFile);
							btnCancel.Text =  LecStore.Properties.Resources.Export_tips_14;
							return ;
						}
						log.Write("Start Transform *.mp4 --> mp4");
						prgUpdate.Minimum = 0;
						prgUpdate.Value = 0;
						prgUpdate.Maximum = strFiles.Length;

						for (int i=0; i<strFiles.Length; i++)
						{
							string strMp4File = strFiles[i];
							lblFiles.Text =  LecStore.Properties.Resources.Export_tips_1 + intFileForTransform + LecStore.Properties.Resources.Export_tips_2 + intFileForTransformCount + LecStore.Properties.Resources.Export_tips_3;
							if (Mp4FormatType(strMp4File) == 1)
							{
								string strF4vFile = Path.ChangeExtension(strMp4File, ".f4v");
								FileInfo fi_rename = new FileInfo(strMp4File);
								// Attributes are set to Normal before the move, which clears a
								// read-only flag on the file.
								fi_rename.Attributes = FileAttributes.Normal;
								fi_rename.MoveTo(strF4vFile);

								string arguments = string.Format("-i \"{0}\" -o \"{1}\"", Path.GetFileName(strF4vFile), Path.GetFileName(strMp4File));
								LecStore.Util.CommonTools.ExecuteApplication(strUtilFile, strSavePath, arguments, true);

							}
							prgUpdate.Value += 1;

							if (bIsCancel)   return;
							System.Windows.Forms.Application.DoEvents();
							intFileForTransform += 1;
                        }

                        lblMessage.Text = LecStore.Properties.Resources.Export_tips_11;
                        System.Windows.Forms.Application.DoEvents();
                        // 删除.f4v文件
                        log.Write("delete f4v files");
                        // Removes the .f4v intermediates left by the renames in this pass.
                        LecStore.Util.CommonTools.ExecuteApplication(strSavePath, @" del /f /q *.f4v ", true);
                    }
                }
                #endregion

                if (bIsCancel) return;
                // 获得 章节信息表
                getIndexListByMediaId(mediaId);
                if (bIsCancel) return;
                btnCancel.Enabled = false;
                lblMessage.Text = LecStore.Properties.Resources.Export_tips_12;
                System.Windows.Forms.Application.DoEvents();
                // 获得流媒体长度信息
                try
                {
                    // Stream lengths arrive later through callbacks after CreatePlayList returns,
                    // so list.xml is written from the timer's tick once the finished flag is set.
                    timerWriteListXml.Start();
                    log.Write("timerWriteListXml Start ");
                    CreatePlayList();
				}
				catch (Exception ex)
				{
					// Failures while connecting or sending the first request are only logged here.
					log.Write(string.Format("** Exception :[{0}]",ex.GetType().ToString()));
					log.Write(string.Format("** Exception Message:[{0}]",ex.Message));
					log.Write(string.Format("** Exception Stack:[{0}]",ex.StackTrace));
				}
			}

		}

		/// <summary>
		/// 从数据库读取
		/// </summary>
		/// <param name="mediaId"></param>
		private void getIndexListByMediaId(int mediaId)
		{
			try
			{
				// Rows are ordered by SeekTime, so indexes.xml lists them in playback order.
				string  strSQL = "select * from tRemarkAndIndexes where  MediaID=" + this.mediaId + "  order by SeekTime";
				DataTable dt = new DataTable();
				m_dataSvr.Fill(strSQL, ref dt);
				string filePath = strSavePath + "\\indexes.xml";
				// DataTable.WriteXml refuses to serialize a table without a name. Any failure in
				// this method is logged and the export continues.
				dt.TableName = "IndexList";
				dt.WriteXml(filePath);
			}
			catch (Exception ex)
			{
				log.Write(string.Format("** Exception {0} in getIndexListByMediaId",ex.GetType().ToString()));
				log.Write(string.Format("** Exception Message [{0}]",ex.Message));
				log.Write(string.Format("** Exception Statck [{0}]",ex.StackTrace));

			}
		}

		/// <summary>
		/// 调用Fms的Server.CallServer()方法获得流媒体的总时长
		/// </summary>
		private void CreatePlayList()
		{
			log.Write("CreatePlayList");
			// Sends only the first length request. Each later request is sent from MyCallBack when
			// the previous reply arrives, so requests go out one at a time and in list order.
			pConnectInfo = RtmpSDK_CreateConnInfo();
            // A result of 0 is treated as a failed connection: a message box is shown, polling
            // stops and Cancel is re-enabled.
            int nConnRes = RtmpSDK_ConnectAdmin(pConnectInfo, sFMsServer, "LecStore", "<FMS_ADMIN_PASSWORD>");
            if (nConnRes == 0)
			{
                System.Windows.Forms.MessageBox.Show(LecStore.Properties.Resources.Export_tips_15);
				timerWriteListXml.Stop();
				btnCancel.Enabled = true;
				return ;
			}

			// mcbhFMS is an instance field, so the delegate stays referenced for as long as the
			// native library may call it.
			RtmpSDK_SetMsgCallBack(pConnectInfo, mcbhFMS);

			callServerCount = 0;
			log.Write(string.Format("callServerCount:{0} ,arrNeedDwnFiles.Count:{1}",callServerCount.ToString(),arrNeedDwnFiles.Count.ToString()));
			if (callServerCount < arrNeedDwnFiles.Count)
			{
				if (pConnectInfo != IntPtr.Zero)
				{
                    // If the state is not 1, no request is sent, so no reply arrives to advance
                    // the count or set the finished flag.
                    if (RtmpSDK_GetConnState(pConnectInfo) == 1)
					{
						string[] Params = new string[3];
						Params[0] = RtmpService.GET_STREAM_LENGTH2;
						// The stream is named with an "mp4:" prefix, for example
						// "mp4:HLec1_d_007.mp4".
						Params[1] = "mp4:" + arrNeedDwnFiles[callServerCount];
						Params[2] = "LecStore";
						log.Write(string.Format("RtmpSDK_CallServer, CallServerCount:{0} , FileName:{1}",callServerCount.ToString(),arrNeedDwnFiles[callServerCount].ToString()));
                        RtmpSDK_CallServer(pConnectInfo, Params, Params.Length);
					}
				}
			}

		}

		/// <summary>
		/// 调用Fms的Server.CallServer()方法获得流媒体的总时长
		/// </summary>
		private static int MyCallBack(string strFMSMsg)
		{
			// Each reply is stored raw for WriteXml. With three files: the first reply makes the
			// count 1 and requests file 1, the second makes it 2 and requests file 2, and the
			// third makes it 3 and sets the finished flag. The method returns 0 to the native
			// caller.
			callServerCount++;
			log.Write(string.Format("MyCallBack,callServerCount:{0},arrNeedDwnFiles.Count:{1}",callServerCount.ToString(), arrNeedDwnFiles.Count.ToString()));
			log.Write(string.Format("MyCallBack,Fms Return Message:[{0}]",strFMSMsg));
			// 将返回消息 添加到数组中
			arrFMSMsg.Add(strFMSMsg);
			if (callServerCount < arrNeedDwnFiles.Count)
			{
				if (pConnectInfo != IntPtr.Zero)
				{
                    if (RtmpSDK_GetConnState(pConnectInfo) == 1)
					{
						string[] Params = new string[3];
						Params[0] = RtmpService.GET_STREAM_LENGTH2;
						Params[1] = "mp4:" + arrNeedDwnFiles[callServerCount];
						Params[2] = "LecStore";
						log.Write(string.Format("RtmpSDK_CallServer, CallServerCount:{0} , FileName:{1}",callServerCount.ToString(),arrNeedDwnFiles[callServerCount].ToString()));
                        RtmpSDK_CallServer(pConnectInfo, Params, Params.Length);
					}
				}
			}
			else 
			{
				GetStreamLenthFinished = true;
				log.Write("GetStreamLenthFinished = true");
			}
			return 0;

		}

		/// <summary>
		/// 视频长度信息写入xml
		/// </summary>
		private void WriteXml()
		{
			// Produces a PlayList dataset with one ChapterInfo table that holds each stream's name
			// and its length as a float.
			log.Write("Start Write XML");
			DataSet ds = new DataSet("PlayList");
			DataTable dt = new DataTable("ChapterInfo");
			dt.Columns.Add("StreamName", System.Type.GetType("System.String"));
			dt.Columns.Add("VideoLength", System.Type.GetType("System.Single"));
			ds.Tables.Add(dt);

			for (int i=0; i < arrFMSMsg.Count ; i++)
			{
				string strFMSMsg = arrFMSMsg[i].ToString();

				if (strFMSMsg != null)
				{
					// Only messages that start with "L" and have at least three comma-separated
					// fields are used; field 1 is the stream name and field 2 is the length.
					if (strFMSMsg.Length >= 1 && strFMSMsg.Substring(0,1) == "L")
					{
						string[] arrMsg = strFMSMsg.Split(',');
						if (arrMsg.Length > 2)
						{
							string strStreamName = arrMsg[1];
							string strVideoLength = arrMsg[2];

							#region
							{
								DataRow drNew = ds.Tables[0].NewRow();
								// Swaps the last four characters for ".mp4" and drops the first
								// four: "mp4:HLec1_d_007.mp4" becomes "HLec1_d_007.mp4". A name
								// shorter than four characters throws, and the timer's catch
								// handles that.
								string strTempValue = strStreamName.Remove(strStreamName.Length - 4, 4) + ".mp4";
								strTempValue = strTempValue.Remove(0, 4);
								drNew["StreamName"] = strTempValue;
								// Parsing with the invariant culture reads the length with a dot
								// as the decimal separator, whatever the local settings are.
								drNew["VideoLength"] = float.Parse(strVideoLength, System.Globalization.CultureInfo.InvariantCulture);
								ds.Tables[0].Rows.Add(drNew);
							}
							#endregion
						}
					}
					System.Threading.Thread.Sleep(50);
				}
			}
			// Clearing the static message list keeps these replies out of any later export.
			arrFMSMsg.Clear();
			string strXmFilePath = strSavePath +"\\list.xml";
			ds.WriteXml(strXmFilePath);
			// The pointer is zeroed after release so the release calls in the cancel and closing
			// handlers skip it.
			if (pConnectInfo != IntPtr.Zero)
			{
                RtmpSDK_ReleaseConnInfo(pConnectInfo);
				pConnectInfo = IntPtr.Zero;
			}
			log.Write("Lec Store Finished.");
            lblMessage.Text = LecStore.Properties.Resources.Export_tips_13;
            btnCancel.Text = LecStore.Properties.Resources.Export_tips_14;
			btnCancel.Enabled = true;
		}

		#endregion

		/// <summary>
		/// Tick方法的理想状态是，在Xml写好之后，tick退出
		/// 如果在没有写完时，发生异常，则在日志中记录信息
		/// 然后继续Tick
		/// 异常信息也显示在窗口上，按钮改为 Close
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void timerWriteListXml_Tick(object sender, System.EventArgs e)
		{
			// The timer is disabled while the tick runs and re-enabled only when the flag is still
			// unset, so after one WriteXml attempt, whether it succeeds or fails, polling stops.
			timerWriteListXml.Enabled = false;
			if (GetStreamLenthFinished)
			{
				try
				{
					WriteXml();
				}
				catch (Exception ex)
				{
					log.Write(string.Format("** Exception [{0}] in WriteXml()", ex.GetType().ToString()));
					log.Write(string.Format("** Exception Message [{0}] in WriteXml()", ex.Message));
					log.Write(string.Format("** Exception StackTrace [{0}] in WriteXml()", ex.StackTrace));
					lblMessage.Text = ex.Message;
					btnCancel.Text =  LecStore.Properties.Resources.Export_tips_14;
					btnCancel.Enabled = true;
				}
				GetStreamLenthFinished = false;
			}
			else
			{
				timerWriteListXml.Enabled = true;
			}
		}

		private static HttpWebRequest GetRequest(string url)
		{
			// Builds a request that sends the current user's default credentials.
			HttpWebRequest loHttp = (HttpWebRequest)WebRequest.Create(url);
			loHttp.Credentials = CredentialCache.DefaultCredentials;
			return (loHttp);
		}

		#region 下载视频文件
		/// <summary>
		/// 视频文件的下载方法
		/// </summary>
		/// <param name="URL"></param>
		/// <param name="filename"></param>
		/// <param name="prog"></param>
		/// <returns></returns>
		public bool DownloadFile(string URL, string filename, ProgressBar prog)
		{
			// Returns false when cancelled or on any error and true otherwise. The bar moves in
			// steps of one buffer.
			if (bIsCancel)
				return false;
			log.Write(string.Format("DownloadFile(),URL:[{0}],filename:[{1}]",URL, filename));
			prog.Minimum = 0;
			prog.Value = 0;
			bool bResult = true;
			HttpWebResponse myrp = null;
			Stream so = null;
			try
			{
				HttpWebRequest Myrq = (HttpWebRequest)HttpWebRequest.Create(URL);
				myrp = (HttpWebResponse)Myrq.GetResponse();
				long totalBytes = myrp.ContentLength;

				Stream st = myrp.GetResponseStream();
				so = new FileStream(filename, FileMode.Create);
				//复制文件大小
				int copyFileBufferSize = GetCopyFileBufferSize(totalBytes);
				//设置缓冲区
				byte[] buffer = new byte[copyFileBufferSize];
				//计算大小
				if (totalBytes % copyFileBufferSize != 0)
				{
					// The maximum is the number of buffer-sized chunks, rounded up: 25 MiB
					// (26214400 bytes) with a 60 KiB buffer gives 426 full chunks and a remainder,
					// so the maximum is 427.
					prog.Maximum = (int)(totalBytes / copyFileBufferSize) + 1;
				}
				else
				{
					prog.Maximum = (int)(totalBytes / copyFileBufferSize);
				}

				long bytesCopied = 0;
				int bytesRead = st.Read(buffer, 0, buffer.Length);
				// Read returns 0 at the end of the response, which ends the loop; a read can
				// return fewer bytes than the buffer holds.
				while (bytesRead > 0)
				{
					if (bIsCancel)
					{
						bResult = false;
						break;
					}
					// The worker body runs on the UI thread, so DoEvents is what lets a Cancel
					// click set the flag in the middle of a download.
					Application.DoEvents();
					so.Write(buffer, 0, bytesRead);
					bytesCopied = bytesCopied + bytesRead;
					// Before the end, the value is the number of whole buffers copied. When the
					// byte count reaches the total, the bar is set to its maximum so that a short
					// final chunk still fills it.
					if (bytesCopied != totalBytes)   //非最后一次缓冲区
						prog.Value = (int)(bytesCopied / copyFileBufferSize);
					else  //最后一次缓冲区
						prog.Value = prog.Maximum;
					bytesRead = st.Read(buffer, 0, buffer.Length);
				}

				so.Close();
				st.Close();
			}
			catch (Exception ex)
			{
				bResult = false;
				// Both branches show the exception message and switch the button to the close
				// caption. A partly written file stays on disk.
				if (ex.Message.IndexOf("404") > -1)
				{
					lblMessage.Text = ex.Message;
					btnCancel.Text =  LecStore.Properties.Resources.Export_tips_14;
				}
				else
				{
					lblMessage.Text = ex.Message;
					btnCancel.Text =  LecStore.Properties.Resources.Export_tips_14;
				}
				log.Write("** Exception:" + ex.GetType().ToString());
				log.Write("** Exception:" + ex.Message);
				log.Write("** Exception Statck" + ex.StackTrace);
			}
			finally
			{
				// 出错时也关闭文件和连接
				if (so != null) so.Close();
				if (myrp != null) myrp.Close();
			}
			return bResult;
		}

		/// <summary>
		/// 设置文件缓冲区大小
		/// </summary>
		/// <param name="_fileLength"></param>
		/// <returns></returns>
		private int GetCopyFileBufferSize(long _fileLength)
		{
			// Integer division gives whole MiB: under 1 MiB gives 0 and a 1 KiB buffer; 1 MiB up
			// to 2 MiB gives a 10 KiB buffer; 2 MiB up to 51 MiB gives 60 KiB; larger files, and
			// zero or unknown (-1) lengths, get 1 KiB.
			if (_fileLength > 0)
			{
				long fileLengthM;
				fileLengthM = _fileLength / 1024 / 1024;    //byte---KB---M

				if (fileLengthM > 0 && fileLengthM <= 1)
					return (10 * 1024);
				else if (fileLengthM > 1 && fileLengthM <= 50)
					return (60 * 1024);
				else
					return 1024;
			}
			else
				return 1024;

		}

		
		#endregion

		/// <summary>
		/// The button's current caption chooses the action: the close caption just closes, and the
		/// cancel caption sets the cancel flag first. With any other caption, only the native
		/// connection is released.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			if (btnCancel.Text ==  LecStore.Properties.Resources.Export_tips_14)
			{
				Close();
			}
			else if (btnCancel.Text ==  LecStore.Properties.Resources.Export_tips_16)
			{
				bIsCancel = true;
				Close();
			}
			if (pConnectInfo != IntPtr.Zero)
			{
                RtmpSDK_ReleaseConnInfo(pConnectInfo);
				pConnectInfo = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Setting the flag makes a running download or conversion loop stop at its next check. The
		/// native connection is released at most once, because the pointer is zeroed afterwards.
		/// </summary>
		private void FrmExport_FormClosing(object sender, FormClosingEventArgs e)
		{
			bIsCancel = true;

			if (pConnectInfo != IntPtr.Zero)
			{
                RtmpSDK_ReleaseConnInfo(pConnectInfo);
                pConnectInfo = IntPtr.Zero;
			}
		}

		/// <summary>
		/// The existing ini is deleted first, so the written file holds only param/path.
		/// </summary>
		private void WriteINI(string path, string iniPath)
		{
			INIClass ini = new INIClass(iniPath);
			//如果已经存在配置文件，则删除
			if (ini.ExistINIFile())
			{
				System.IO.File.Delete(iniPath);
			}
			ini.IniWriteValue("param", "path", path);
		}
		#region P/Invoke Rtmp Sdk Functions (Use Unmanaged DLL)
        /// <summary>
        /// Native RTMP functions. CreateConnInfo returns the handle that the other calls take, and
        /// ReleaseConnInfo frees it.
        /// </summary>
        [DllImport("RtmpSDK.dll", EntryPoint = "RtmpSDK_CreateConnInfo")]
        public static extern IntPtr RtmpSDK_CreateConnInfo();

        [DllImport("RtmpSDK.dll", EntryPoint = "RtmpSDK_ReleaseConnInfo")]
        public static extern int RtmpSDK_ReleaseConnInfo(IntPtr conn);

        [DllImport("RtmpSDK.dll", EntryPoint = "RtmpSDK_Connect")]
        public static extern int RtmpSDK_Connect(IntPtr conn, string strFMSAddress);

        [DllImport("RtmpSDK.dll", EntryPoint = "RtmpSDK_ConnectAdmin")]
        public static extern int RtmpSDK_ConnectAdmin(IntPtr conn,
        string strUrl,
        string strLoginName,
        string strPswd);

        [DllImport("RtmpSDK.dll", EntryPoint = "RtmpSDK_CallServer")]
        public static extern int RtmpSDK_CallServer(IntPtr conn, string[] strMsg, int nParams);

        [DllImport("RtmpSDK.dll", EntryPoint = "RtmpSDK_SetMsgCallBack")]
        private static extern int RtmpSDK_SetMsgCallBack(IntPtr conn, MsgCallBackHandler fcb);

        [DllImport("RtmpSDK.dll", EntryPoint = "RtmpSDK_GetConnState")]
        private static extern int RtmpSDK_GetConnState(IntPtr conn);

        [DllImport("RtmpSDK.dll", EntryPoint = "RtmpSDK_StreamControl")]
        private static extern int RtmpSDK_StreamControl(IntPtr conn, RtmpControlType controlType);
		#endregion
		#region P/Invoke Rtmp SDK functions (UseMux Unmanaged DLL)
		/// <summary>
		/// Mp4FormatType decides which .mp4 files the second conversion pass renames and converts.
		/// </summary>
		[DllImport("muxdll.dll")]
		public static extern int Mp4FileInfo(string filename, out int msecs);

		[DllImport("muxdll.dll")]
		public static extern int Mp4FormatType(string fileName);
		#endregion
	
	}
}
