/*
 * Exercises FilesAction resources on the sys_res_* tables: temp uploads becoming resources,
 * storage chosen by a config's storemedia, folder scans, base64 repair and deletion with a backup,
 * plus Files helpers, WebFtp paths and chunked HTTP downloads. The fields place the temp, service
 * and cloud folders under TestDb.Folder, and Config inserts a sys_res_config row and reads it back
 * as a DBResConfig.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MidaLia.action;
using MidaLia.dao;
using MidaLia.entity;
using MidaLia.lang;
using MidaLia.net;
using MidaLia.web;
using Xunit;
using Record = MidaLia.data.Record;

namespace MidaLia.Tests
{
    /// <summary>File resources of FilesAction, on the sys_res_* tables and folders under a temporary one.</summary>
    public class FilesTests
    {
        readonly string Temp = Path.Combine(TestDb.Folder, "temp");
        readonly string Service = Path.Combine(TestDb.Folder, "service");
        readonly string Cloud = Path.Combine(TestDb.Folder, "qiniu");
        readonly YFDao dao = TestDb.Dao();

        /// <summary>
        /// xUnit runs this before each test, so the settings are set again and the three resource
        /// tables start empty every time.
        /// </summary>
        public FilesTests()
        {
            Configs.Put("tempUpFileDir", Temp);
            Configs.Put("ServicePath", Service);
            Configs.Put("QiniuStoreDir", Cloud);
            foreach (var table in new[] { "sys_res_config", "sys_res_files", "sys_res_tempfiles" }) dao.Exec("delete from " + table);
        }

        DBResConfig Config(string id, string storemedia, string dirpath, int autoscan = 0, int base64 = 0)
        {
            dao.Insert("sys_res_config", new Record { { "id", id }, { "storemedia", storemedia }, { "dirpath", dirpath }, { "version", "1" }, { "isshare", 1 }, { "isautoscan", autoscan }, { "isbase64", base64 } });
            return dao.Fetch<DBResConfig>(id);
        }

        /// <summary>ScanLoadFiles answers an unstarted task.</summary>
        static Task Scan(string resid)
        {
            // Started here because ScanLoadFiles hands back an unstarted task, and awaiting an
            // unstarted task never finishes.
            var scan = FilesAction.ScanLoadFiles(resid);
            scan.Start();
            return scan;
        }

        DBResFile Resource(string resid) => dao.Fetch<DBResFile>(resid, "resid");

        [Fact]
        public void TempFileBecomesALocalResourceThenIsDeletedWithABackup()
        {
            var local = Path.Combine(TestDb.Folder, "local");
            Config("c1", "local", local);
            // Writes the bytes to the temp folder as savename and records md5, which TempToRes
            // then selects on.
            Assert.True(FilesAction.ToTempFile(Encoding.UTF8.GetBytes("hello"), new { savename = "a.txt", oldname = "a.txt", md5 = "m1" }).Result);
            Assert.True(File.Exists(Path.Combine(Temp, "a.txt")));
            Assert.True(FilesAction.TempToRes("md5='m1'", "id='c1'", null, null).Result);
            var res = Resource("c1");
            Assert.Equal("hello", File.ReadAllText(res.filepath));
            // A local resource's URL is expected to be the temp folder and the name joined by a
            // forward slash.
            Assert.Equal(Temp + "/a.txt", FilesAction.GetResUrl(res));

            var receipt = FilesAction.DeleteRes(new List<DBResFile> { res });
            Assert.True(receipt.Result, receipt.Message);
            Assert.False(File.Exists(res.filepath));
            Assert.Null(Resource("c1"));
            Assert.Equal(0, dao.Count("sys_res_tempfiles", ""));
            // Deleting is expected to remove the file, the resource row and the temp rows, leaving
            // one deletes_*.gzip backup in the temp folder.
            Assert.Single(Directory.GetFiles(Temp, "deletes_*.gzip"));
        }

        [Fact]
        public void CloudResourceGoesUpAnswersAnAddressAndIsDeleted()
        {
            Site.Host.Run(CloudResourceInTheSite);
        }

        /// <summary>In the site's domain: GetResUrl reads the address of the request under way.</summary>
        static void CloudResourceInTheSite()
        {
            // Static settings belong to each application domain, so the constructor's Configs.Put
            // values do not reach here, and the site's configuration is loaded instead.
            Assert.True(Configs.LoadSettingsFromWebConfig(null));
            var dao = new YFDao();
            dao.Insert("sys_res_config", new Record { { "id", "c2" }, { "storemedia", "cloud" }, { "version", "1" } });
            var conf = dao.Fetch<DBResConfig>("c2");
            var file = new DBResFile { id = "r2", IsNew = true, filename = "c.txt", oldname = "c.txt", md5 = "m2" };
            // ToResFile answers a task whose result has its own Result flag.
            Assert.True(FilesAction.ToResFile(Encoding.UTF8.GetBytes("cloudy"), conf, file).Result.Result);
            var url = FilesAction.GetResUrl(dao.Fetch<DBResFile>("c2", "resid"));
            // The expected address is a path under the site's upload folder, which
            // File.ReadAllText below opens directly.
            Assert.Equal(Files.RepairPath("~/upload/qiniu/c.txt"), url);
            Assert.Equal("cloudy", File.ReadAllText(url));
            Assert.True(FilesAction.DeleteRes(new List<DBResFile> { dao.Fetch<DBResFile>("c2", "resid") }).Result);
            Assert.False(File.Exists(url));
            Assert.Equal(0, dao.Count("sys_res_files", ""));
        }

        [Fact]
        public async Task ScanFindsNewFilesInAServerFolderAndKeepsTheOnesThere()
        {
            Directory.CreateDirectory(Path.Combine(Service, "scan"));
            File.WriteAllText(Path.Combine(Service, "scan", "new.txt"), "new");
            File.WriteAllText(Path.Combine(Service, "old.txt"), "old");
            Config("c3", "server", "scan", 1);
            dao.Insert("sys_res_files", new Record { { "id", "old" }, { "resid", "c3" }, { "filename", "old.txt" }, { "filepath", "old.txt" }, { "storemedia", "server" }, { "version", "0" }, { "suffix", ".txt" } });

            await Scan("c3");
            Assert.Equal("new", Encoding.UTF8.GetString(dao.Fetch<DBResFile>("new.txt", "filename").filedata));
            // The scan is expected to store new.txt's bytes in filedata and not to mark lost the
            // pre-registered row for old.txt, which is still on disk.
            Assert.NotEqual("lost", dao.Fetch("sys_res_files", "old").GetString("status"));
        }

        [Fact]
        public async Task ResourcesGoToTheStoreOfTheirConfigAndTempFilesAnswerTheirRow()
        {
            // Points ServicePath under the application root; the finally block removes that tree.
            Configs.Put("ServicePath", "~/upload/res-tests");
            var server = Files.RepairPath("~/upload/res-tests/s4");
            try
            {
                var one = new byte[] { 7 };
                Assert.True((await FilesAction.ToResFile(one, Config("c4", "server", "s4", 1), new DBResFile { id = "r4", IsNew = true, filename = "one.bin" })).Result);
                Assert.Equal("server", Resource("c4").storemedia);
                // Server storage is expected to place the file under ServicePath and the config's
                // dirpath.
                Assert.Equal(one, File.ReadAllBytes(Path.Combine(server, "one.bin")));
                File.WriteAllText(Path.Combine(server, "two.txt"), "two");
                await Scan("c4");
                Assert.NotNull(dao.Fetch<DBResFile>("two.txt", "filename"));

                var local = Config("c5", "local", Path.Combine(TestDb.Folder, "local5"));
                // The file asks for db storage, but the row is expected to take local from its
                // config.
                Assert.True((await FilesAction.ToResFile(one, local, new DBResFile { id = "r5", IsNew = true, storemedia = "db", filename = "five.bin" })).Result);
                Assert.Equal("local", Resource("c5").storemedia);

                Config("c6", "db", null, 1, 1);
                // This db row, under a base64-enabled config, has data but no base64: the scan is
                // expected to fill it, and RepairRes to fill it again once it is cleared and
                // version is reset.
                dao.Insert("sys_res_files", new Record { { "id", "r6" }, { "resid", "c6" }, { "storemedia", "db" }, { "version", "0" }, { "suffix", ".bin" }, { "filedata", one } });
                await Scan("c6");
                Assert.Equal("Bw==", Resource("c6").base64);
                dao.Exec("update sys_res_files set base64=null, version='0' where id='r6'");
                FilesAction.RepairRes(dao.Fetch<DBResConfig>("c6"));
                Assert.Equal("Bw==", Resource("c6").base64);

                var info = new { savename = "t.txt", oldname = "t.txt", md5 = "m7" };
                FilesAction.ToTempFile(one, info);
                // The same info was sent just before, yet the call is expected to answer the
                // temp-file row again, and so is the overload that takes a file path.
                Assert.Equal("t.txt", ((DBTempFiles)FilesAction.ToTempFile(one, info).Data).savename);
                Assert.Equal("t.txt", ((DBTempFiles)FilesAction.ToTempFile(Path.Combine(server, "one.bin"), info).Data).savename);
            }
            finally
            {
                Directory.Delete(Files.RepairPath("~/upload"), true);
            }
        }

        [Fact]
        public void FtpGoesIntoSubFoldersOfTheCurrentOne()
        {
            var ftp = new WebFtp("localhost", "base", "user", "secret");
            ftp.GotoDirectory("sub", false);
            ftp.GotoDirectory("deep", false);
            // Each call with false is expected to descend from the current folder, appending sub
            // and then deep to the base URI.
            Assert.Equal("ftp://localhost/base/sub/deep/", ftp.BasicURI);
        }
        [Fact]
        public async Task Base64IsMadeFromTheFileOfARowWithoutData()
        {
            var file = Path.Combine(TestDb.Folder, "eight.txt");
            File.WriteAllText(file, "eight");
            var conf = Config("c8", "local", null, 1, 1);
            // The row has a file path but no filedata, so the base64 must be built from the file
            // on disk, both by the scan and by RepairRes after everything is cleared.
            dao.Insert("sys_res_files", new Record { { "id", "r8" }, { "resid", "c8" }, { "storemedia", "local" }, { "filepath", file }, { "version", "0" }, { "suffix", ".txt" } });
            await Scan("c8");
            Assert.Equal("ZWlnaHQ=", Resource("c8").base64);
            dao.Exec("update sys_res_files set base64=null, filedata=null, version='0' where id='r8'");
            FilesAction.RepairRes(conf);
            Assert.Equal("ZWlnaHQ=", Resource("c8").base64);
        }

        [Fact]
        public void FilesAreFoundReadAndUnpackedWherever()
        {
            var folder = Files.RepairPath("~/files-tests");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "noext"), "plain");
            // A file without an extension is expected to be listed by both GetFileNames and
            // ScanDir.
            Assert.Single(Files.GetFileNames("~/files-tests"));
            Assert.Single(Files.ScanDir("~/files-tests"));
            Assert.Equal("plain", Encoding.UTF8.GetString(Files.FileToBytes(Path.Combine(folder, "noext"))));
            var zip = Path.Combine(folder, "a.gz");
            Assert.True(Files.Compress(Path.Combine(folder, "noext"), zip));
            // The target lies in a folder named a.txt that does not exist yet, so Decompress is
            // expected to create it.
            var target = Path.Combine(folder, "a.txt", "a.txt");
            Assert.True(Files.Decompress(zip, target));
            Assert.Equal("plain", File.ReadAllText(target));
            Files.DeleteDirectory("~/files-tests");
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void RemoteFilesAreReadWholeWhenSentInChunks()
        {
            // Port 0 makes the system pick a free port, which is released again for the
            // HttpListener to claim.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var prefix = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            var body = new byte[70000];
            new System.Random(1).NextBytes(body);
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            var serve = listener.GetContextAsync().ContinueWith(t =>
            {
                t.Result.Response.SendChunked = true;
                // Ten chunked writes of 7000 bytes from a fixed-seed buffer form the 70000-byte
                // body, so GetFileBytes must read to the end of the stream, not just the first
                // chunk.
                for (var i = 0; i < body.Length; i += 7000) t.Result.Response.OutputStream.Write(body, i, 7000);
                t.Result.Response.Close();
            });
            try
            {
                Assert.Equal(body, Files.GetFileBytes(prefix + "file.bin"));
            }
            finally
            {
                // Waits at most five seconds for the server task, then stops the listener whether
                // or not the assertion passed.
                serve.Wait(5000);
                listener.Stop();
            }
        }
    }
}
