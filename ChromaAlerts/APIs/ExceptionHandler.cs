/*
 * Sends an opt-in crash report and returns an id that ties its parts together. When the process
 * was started with the /crashreport argument, Handle posts a text report and can also write,
 * upload and delete a minidump of the current process. In every other case, and on any failure of
 * the text upload, it returns Guid.Empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace ChromaAlerts.APIs
{
    public static class ExceptionHandler
    {
        public static Guid Handle(Exception exception, bool dump = true, string addinfo = "")
        {
            // Reporting is enabled only by this exact command-line argument. Without it nothing is
            // sent, and the result is the same as for a failed upload.
            if (Environment.GetCommandLineArgs().Contains("/crashreport"))
            {
                try
                {
                    using (WebClient wc = new WebClient())
                    {
                        // The same id goes in both upload URLs and in the dump file name, so the
                        // text report and the dump can be matched.
                        Guid eid = Guid.NewGuid();
                        wc.UploadString("https://reports.example/crashreporting/crash.php?id=" + eid, addinfo + "\n" + Assembly.GetExecutingAssembly().FullName + "\n" + exception.Message + "\n" + exception.StackTrace);

                        if (dump)
                        {
                            string dumpPath = Path.Combine(Path.GetTempPath(), "TwitchChroma" + eid + ".mdmp");
                            // Failures while writing or uploading the dump are swallowed, so the
                            // already-created id is still returned.
                            try
                            {
                                using (var fs = new FileStream(dumpPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Write))
                                {
                                    MiniDump.Write(fs.SafeFileHandle, MiniDump.Option.Normal, MiniDump.ExceptionInfo.Present);
                                }
                                wc.UploadFile("https://reports.example/crashreporting/crash.php?dmp=1&id=" + eid, "POST", dumpPath);
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                // The temporary dump file is deleted whether or not the upload
                                // succeeded.
                                File.Delete(dumpPath);
                            }
                        }

                        return eid;
                    }
                }
                catch (Exception)
                {
                    return Guid.Empty;
                }
            }
            else
            {
                return Guid.Empty;
            }

        }
    }
}
