/*
 * Keeps two XML registration files in the folder of the B1 client executable: one lists installed
 * add-ons and the other lists add-ons being installed. Register and Remove read the installed
 * list, change it in memory and write the whole list back through SaveInternal. They do this while
 * holding the UpdateDaemon.SynchronizedRoot lock, so two updates cannot interleave their reads and
 * writes. RemoveInstalling edits the installing list in place through one open stream. Both file
 * locations are worked out from B1Client.GetB1ClientInstalledFullPath on first use and then
 * cached.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Evbetix.ClientAgent.Model;

namespace Evbetix.ClientAgent
{
    class ExtensionRegistration
    {
        /// <summary>
        /// One serializer per collection type, created once and reused by every read and write
        /// below.
        /// </summary>
        static XmlSerializer installedSerializer = new XmlSerializer(typeof (InstalledAddOnCollection));
        static XmlSerializer installingSerializer = new XmlSerializer(typeof (InstallingAddOnCollection));

        static string installedRegFile;
        public static string InstalledRegFile
        {
            get
            {
                // The path is computed on first access and cached, so a later change to the client
                // location is not picked up.
                if (installedRegFile == null)
                {
                    string dir = Path.GetDirectoryName(B1Client.GetB1ClientInstalledFullPath());
                    installedRegFile = Path.Combine(dir, "AddOnsLocalRegistration.evbetix");
                }
                return installedRegFile;
            }
        }

        private static string installingRegFile;
        public static string InstallingRegFile
        {
            get
            {
                if (installingRegFile == null)
                {
                    string dir = Path.GetDirectoryName(B1Client.GetB1ClientInstalledFullPath());
                    installingRegFile = Path.Combine(dir, "AddOnsInstall.evbetix");
                }
                return installingRegFile;
            }
        }

        public static void Register(InstalledAddOn addon)
        {
            InstalledAddOnCollection aocol;
            lock (UpdateDaemon.SynchronizedRoot)
            {
                // A missing file means nothing is registered yet, so a new empty list is started
                // and SaveInternal creates the file.
                if (File.Exists(InstalledRegFile))
                {
                    using (StreamReader reader = new StreamReader(InstalledRegFile))
                    {
                        aocol = (InstalledAddOnCollection)installedSerializer.Deserialize(reader);
                    }
                }
                else
                {
                    aocol = new InstalledAddOnCollection();
                    aocol.AddOns = new List<InstalledAddOn>();
                }
                // Entries are not checked for duplicates, so registering the same add-on twice
                // leaves two entries.
                aocol.AddOns.Add(addon);
                SaveInternal(aocol);
            }
        }

        public static void Save(InstalledAddOnCollection collection)
        {
            lock (UpdateDaemon.SynchronizedRoot)
            {
                SaveInternal(collection);
            }
        }

        /// <summary>
        /// Callers hold SynchronizedRoot. XmlWriter.Create replaces the installed file, so the
        /// given collection becomes its entire content.
        /// </summary>
        static void SaveInternal(InstalledAddOnCollection collection)
        {
            using (XmlWriter mstream = XmlWriter.Create(InstalledRegFile))
            {
                installedSerializer.Serialize(mstream, collection, collection.Namespaces);
            }
        }

        public static void Remove(int addOnId)
        {
            InstalledAddOnCollection aocol;
            lock (UpdateDaemon.SynchronizedRoot)
            {
                if (File.Exists(InstalledRegFile))
                {
                    using (StreamReader reader = new StreamReader(InstalledRegFile))
                    {
                        aocol = (InstalledAddOnCollection)installedSerializer.Deserialize(reader);
                    }
                    if (aocol.AddOns != null)
                    {
                        // Entries are matched on Common.ID and every match is removed. The file is
                        // rewritten only if something was removed, so an unknown ID leaves it
                        // unchanged.
                        int removeCnt = aocol.AddOns.RemoveAll(addon => addon.Common.ID == addOnId);
                        if (removeCnt > 0)
                            SaveInternal(aocol);
                    }
                }
            }
        }

        public static void RemoveInstalling(int addOnId)
        {
            try
            {
                // The lock is inside the try, so a missing installing file is treated as nothing
                // to remove and its FileNotFoundException is swallowed.
                lock (UpdateDaemon.SynchronizedRoot)
                {
                    // A single read-write stream is used for both reading and rewriting.
                    // FileShare.Read lets other code read the file while it is open but blocks
                    // other writers.
                    using (FileStream mstream = File.Open(InstallingRegFile, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                    {
                        StreamReader reader = new StreamReader(mstream, true);
                        InstallingAddOnCollection aocol = (InstallingAddOnCollection)installingSerializer.Deserialize(reader);
                        if (aocol.AddOns != null)
                        {
                            int removeCnt = aocol.AddOns.RemoveAll(addon => addon.ID == addOnId);
                            if (removeCnt > 0)
                            {
                                // Rewinds so the new XML overwrites the old from byte zero. If the
                                // new content is shorter, SetLength drops the leftover tail: for
                                // example, a 500-byte file rewritten with 420 bytes is cut to 420.
                                mstream.Position = 0;
                                SaveInternal(mstream, aocol);
                                // Truncate file
                                mstream.SetLength(mstream.Position);
                            }
                        }
                        // Disposing the reader also closes mstream, so the stream's own dispose at
                        // the end of the using block does nothing more.
                        reader.Dispose();
                    }
                }
            }
            catch (FileNotFoundException) { }
        }

        /// <summary>
        /// Writes at the stream's current position; the caller is responsible for rewinding and
        /// truncating.
        /// </summary>
        static void SaveInternal(FileStream fs, InstallingAddOnCollection collection)
        {
            installingSerializer.Serialize(fs, collection, collection.Namespaces);
        }
    }
}
