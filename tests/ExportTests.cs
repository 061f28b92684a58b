/*
 * Runs LecStore.exe end to end through Export, against a local web server and a MySQL index table,
 * then checks the save folder, the names requested, config.ini and the log. WordExport is a class
 * fixture: it seeds index rows, runs one two-chapter export, waits for list.xml and clicks the
 * dialog button, so most tests inspect that single run. The other tests start their own Export
 * with a different streams folder, locale, environment or a stalled server. Parallel test runs are
 * off for the assembly; the runs share the table, config.ini and the log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LecStore.Tests
{
	/// <summary>
	/// `word 2 df 7 FOLDER` exported once, with index rows for media 7 and 8 in the database, then closed
	/// </summary>
	public class WordExport : IDisposable
	{
		public readonly Export Export = new Export(Export.Streams);
		/// <summary>
		/// True when the program exited within 10 s of the click.
		/// </summary>
		public readonly bool Closed;
		/// <summary>config.ini as the export left it, before other exports write it again</summary>
		public readonly string[] ConfigIni;

		public WordExport()
		{
			// Deleting first makes the seed repeatable after a run that left rows behind.
			Sql("delete from tRemarkAndIndexes where MediaID in (@p0, @p1)", 7, 8);
			// The rows are out of SeekTime order and include one row for media 8, so the index
			// test checks both the sort and the MediaID filter.
			Sql("insert into tRemarkAndIndexes (MediaID, SeekTime, Remark) values (@p0, @p1, @p2), (@p3, @p4, @p5), (@p6, @p7, @p8)",
				7, 30, "second", 8, 5, "other", 7, 10, "first");
			Export.Start("word 2 df 7");
			// WaitFor polls for about 60 s; its result is ignored here and shows up in the tests'
			// own asserts.
			Export.WaitFor(() => File.Exists(Export.In("list.xml")));
			Export.ClickButton();
			Closed = Export.Ends();
			// config.ini lives in the program folder, not the save folder, so it is copied now,
			// before later exports rewrite it.
			string ini = Path.Combine(Export.ExeDir, "config.ini");
			ConfigIni = File.Exists(ini) ? File.ReadAllLines(ini) : new string[0];
			Export.Close();
		}

		static void Sql(string sql, params object[] values)
		{
			using (MySqlConnection conn = new MySqlConnection(Export.Config.ConnectionStrings.ConnectionStrings["LecStore"].ConnectionString))
			using (MySqlCommand cmd = new MySqlCommand(sql, conn))
			{
				conn.Open();
				// Values bind by position to @p0, @p1 and so on.
				for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
				cmd.ExecuteNonQuery();
			}
		}

		public void Dispose()
		{
			Sql("delete from tRemarkAndIndexes where MediaID in (@p0, @p1)", 7, 8);
			Export.Dispose();
		}
	}

	public class ExportTests : IClassFixture<WordExport>
	{
		/// <summary>
		/// Chapters 0 and 1 in request order, the d file before the f file for each.
		/// </summary>
		static readonly string[] WordFiles = { "Hword_d_000", "Hword_f_000", "Hword_d_001", "Hword_f_001" };

		readonly Export word;
		readonly WordExport fixture;

		public ExportTests(WordExport fixture)
		{
			this.fixture = fixture;
			word = fixture.Export;
		}

		/// <summary>A sample file with another ftyp major brand: "mp42" is what f4vpp makes of it</summary>
		static byte[] WithBrand(string name, string brand)
		{
			byte[] data = File.ReadAllBytes(Path.Combine(Export.Streams, name));
			// In a file that opens with an ftyp box, offset 8 holds the major brand, after the
			// 4-byte size and the 4-byte type.
			Encoding.ASCII.GetBytes(brand).CopyTo(data, 8);
			return data;
		}

		[Fact]
		public void DownloadsTheChapterFilesAndThePlayer()
		{
			// Exactly the four chapter files in order, then the player files; nothing else is
			// fetched over HTTP.
			Assert.Equal(WordFiles.Select(f => f + ".f4v").Concat(new[] { "MoviePlayer.exe", "MoviePlayer.swf" }), word.Requests);
			Assert.Equal(File.ReadAllBytes(Path.Combine(Export.Streams, "MoviePlayer.exe")), File.ReadAllBytes(word.In("MoviePlayer.exe")));
			Assert.Equal(File.ReadAllBytes(Path.Combine(Export.Streams, "MoviePlayer.swf")), File.ReadAllBytes(word.In("MoviePlayer.swf")));
			Assert.Contains("objectSource='MoviePlayer.swf'", File.ReadAllText(word.In("Play.html")));
			// config.ini holds only [param] with the save folder and a trailing backslash.
			Assert.Equal(new[] { "[param]", "path=" + word.Folder + "\\" }, fixture.ConfigIni);
			Assert.Contains("filename:[" + word.Folder + "\\Hword_f_001.f4v]", File.ReadAllText(Path.Combine(Export.ExeDir, "LecStore.log")));
		}

		[Fact]
		public void DownloadsAChapterOfTwentyMegabytes()
		{
			string streams = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "largestreams");
			Directory.CreateDirectory(streams);
			byte[] data = File.ReadAllBytes(Path.Combine(Export.Streams, "Hword_d_000.f4v"));
			// Array.Resize pads with zeros, so the chapter is the sample plus 20,000,000 zero
			// bytes.
			Array.Resize(ref data, data.Length + 20000000);
			File.WriteAllBytes(Path.Combine(streams, "Hlarge_d_000.f4v"), data);
			using (Export export = new Export(streams))
			{
				export.Start("large 1 d 7");
				Assert.True(Export.WaitFor(() => File.Exists(export.In("list.xml"))));
				// Expected output: the same bytes with brand mp42, saved as .mp4.
				Encoding.ASCII.GetBytes("mp42").CopyTo(data, 8);
				Assert.Equal(data, File.ReadAllBytes(export.In("Hlarge_d_000.mp4")));
			}
		}

		[Fact]
		public void ConvertsTheF4vFilesToMp4()
		{
			foreach (string f in WordFiles)
				Assert.Equal(WithBrand(f + ".f4v", "mp42"), File.ReadAllBytes(word.In(f + ".mp4")));
			Assert.Empty(Directory.GetFiles(word.Folder, "*.f4v"));
		}

		[Fact]
		public void SavesTheMediasIndexesInSeekTimeOrder()
		{
			DataSet ds = new DataSet();
			ds.ReadXml(word.In("indexes.xml"));
			DataRow[] rows = ds.Tables["IndexList"].Select();
			// The media 8 row is left out, and 10 comes before 30 even though 30 was inserted
			// first.
			Assert.Equal(new[] { "7", "7" }, rows.Select(r => r["MediaID"]));
			Assert.Equal(new[] { "10", "30" }, rows.Select(r => r["SeekTime"]));
			Assert.Equal(new[] { "first", "second" }, rows.Select(r => r["Remark"]));
		}

		[Fact]
		public void ListsTheStreamsLengthsThenCloses()
		{
			DataSet ds = new DataSet();
			ds.ReadXml(word.In("list.xml"));
			Assert.Equal(new[] { "Hword_d_000.mp4 12.5", "Hword_f_000.mp4 30", "Hword_d_001.mp4 45.25", "Hword_f_001.mp4 61" },
				ds.Tables["ChapterInfo"].Select().Select(r => r["StreamName"] + " " + r["VideoLength"]));
			Assert.True(fixture.Closed);
		}

		[Fact]
		public void ListsTheLengthsWhereTheDecimalSeparatorIsAComma()
		{
			using (Export export = new Export(Export.Streams))
			{
				// Under this locale the length must still read 12.5, not 12,5.
				export.Lang = "de_DE.UTF-8";
				export.Start("word 1 d 7");
				Assert.True(Export.WaitFor(() => File.Exists(export.In("list.xml"))));
				DataSet ds = new DataSet();
				ds.ReadXml(export.In("list.xml"));
				Assert.Equal("12.5", ds.Tables["ChapterInfo"].Rows[0]["VideoLength"]);
			}
		}

		[Fact]
		public void MediaTheServerDoesNotHoldSavesNothingAndCloses()
		{
			using (Export export = new Export(Export.Streams))
			{
				export.Start("none 11 dfbcx 7");
				List<string> names = new List<string>();
				// 11 chapters times 5 types gives 55 names, none of which the server holds.
				for (int i = 0; i < 11; i++)
					foreach (char type in "dfbcx")
						names.Add(string.Format("Hnone_{0}_{1:000}.f4v", type, i));
				Assert.True(Export.WaitFor(() => export.Requests.Count == names.Count));
				// A further second shows that no request follows the 55th.
				Thread.Sleep(1000);
				Assert.Equal(names, export.Requests);
				Assert.Empty(Directory.GetFileSystemEntries(export.Folder));
				export.ClickButton();
				Assert.True(export.Ends());
			}
		}

		[Fact]
		public void CancelStopsTheDownloadsAndCloses()
		{
			using (Export export = new Export(Export.Streams))
			{
				// The server sends half of each file and holds the rest until Set.
				export.Stall = new ManualResetEvent(false);
				export.Start("word 2 df 7");
				Assert.True(Export.WaitFor(() => export.Requests.Count == 1));
				// Cancel is clicked while the first file is half sent; the program must then end
				// after requesting only that one file.
				export.ClickButton();
				Thread.Sleep(500);
				export.Stall.Set();
				Assert.True(export.Ends());
				Assert.Equal(new[] { "Hword_d_000.f4v" }, export.Requests);
			}
		}

		[Fact]
		public void ConvertsTheMp4FilesThatAreF4vInside()
		{
			string streams = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mp4streams");
			Directory.CreateDirectory(streams);
			// The media name carries .mp4, so chapter names keep it. One file keeps the sample's
			// bytes; the other gets brand isom.
			File.Copy(Path.Combine(Export.Streams, "Hword_d_000.f4v"), Path.Combine(streams, "Htalk.mp4_d_000.mp4"), true);
			File.WriteAllBytes(Path.Combine(streams, "Htalk.mp4_f_000.mp4"), WithBrand("Hword_f_000.f4v", "isom"));
			using (Export export = new Export(streams))
			{
				export.Start("talk.mp4 1 df 9");
				Assert.True(Export.WaitFor(() => File.Exists(export.In("list.xml"))));
				Assert.Equal(WithBrand("Hword_d_000.f4v", "mp42"), File.ReadAllBytes(export.In("Htalk.mp4_d_000.mp4")));
				// The isom file must be saved byte for byte as served.
				Assert.Equal(WithBrand("Hword_f_000.f4v", "isom"), File.ReadAllBytes(export.In("Htalk.mp4_f_000.mp4")));
				Assert.Empty(Directory.GetFiles(export.Folder, "*.f4v"));
			}
		}

		[Fact]
		public void WithoutTheMediaServerWritesNoList()
		{
			using (Export export = new Export(Export.Streams))
			{
				// With FMS_STREAMS unset, indexes.xml is still written, but list.xml still does
				// not appear 1.5 s later.
				export.FmsStreams = null;
				export.Start("word 1 d 7");
				Assert.True(Export.WaitFor(() => File.Exists(export.In("indexes.xml"))));
				Thread.Sleep(1500);
				Assert.False(File.Exists(export.In("list.xml")));
			}
		}
	}
}
