// Stand-in for the Qiniu cloud store: the cloud cannot be had here and no registry serves its
// client. It keeps the objects in a local folder, the setting "QiniuStoreDir", and answers with
// the path of each object as its address. Compiled into MidaLia (src/MidaLia.csproj links it),
// since it reads MidaLia's settings.
using System;
using System.IO;
using MidaLia.lang;
using MidaLia.web;

namespace MidaLia.store
{
    public class StoreQiNiu
    {
        readonly string _folder = Files.RepairPath(Configs.GetString("QiniuStoreDir") ?? "~/qiniu");

        public bool Upload(Stream stream, string key)
        {
            try
            {
                Directory.CreateDirectory(_folder);
                using var file = File.Create(GetDownUrl(key));
                stream.CopyTo(file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string GetDownUrl(string key)
        {
            return Path.Combine(_folder, Path.GetFileName(key));
        }

        public void DeleteFile(string key)
        {
            File.Delete(GetDownUrl(key));
        }
    }
}
