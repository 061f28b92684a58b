/*
 * Appends lines to a file in the application's base directory. Write prefixes the local time and a
 * class name. A static lock serializes appends across all instances in the process.
 */
using System;
using System.IO;

namespace LecStore.Util
{
	/// <summary>
	/// 日志：追加到程序目录下的日志文件
	/// </summary>
	public class Log
	{
		private static object objLock = new object();

		private string strFilePath;

		private string strClassName;

		public Log(string fileName, string className)
		{
			strFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
			strClassName = className;
		}

		/// <summary>
		/// 写入 "[时间] [类名] 消息"
		/// </summary>
		public void Write(string msg)
		{
			WriteNoTime(string.Format("[{0}] [{1}] {2}", DateTime.Now.ToString(), strClassName, msg));
		}

		public void WriteNoTime(string msg)
		{
			lock (objLock)
			{
				File.AppendAllText(strFilePath, msg + Environment.NewLine);
			}
		}
	}
}
