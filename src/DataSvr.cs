/*
 * Runs a SQL query against MariaDB and fills the caller's DataTable, using a new connection for
 * each call.
 */
using System.Data;
using MySqlConnector;

namespace Miredex.DataSvr
{
	/// <summary>
	/// 数据服务：在 MariaDB 上执行查询
	/// </summary>
	public class DataSvr
	{
		private string strConnection;

		public DataSvr(string connectionString)
		{
			strConnection = connectionString;
		}

		/// <summary>
		/// 执行查询，结果填入 dt
		/// </summary>
		public void Fill(string sql, ref DataTable dt)
		{
			using (MySqlConnection conn = new MySqlConnection(strConnection))
			{
				// The adapter opens the still-closed connection itself and closes it again once
				// rows are added.
				new MySqlDataAdapter(sql, conn).Fill(dt);
			}
		}
	}
}
