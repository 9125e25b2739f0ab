/*
 * Keeps a high-score list of at most MaxEntries, sorted from highest score down, and stores it
 * together with an unlocked-tier value in one binary file. CheckEntry inserts a new result by rank
 * and records its position in lastIndex. LoadFromFile and SaveToFile open the same storage
 * container synchronously. They read or write the entries first, then a tagged trailer, and the
 * two orders must match. Errors while the file is read or written are swallowed, so a failed load
 * leaves the table as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework.Storage;

namespace Explosive
{
    public class ScoreTable
    {
        private Game1 game;

        public class Entry
        {
            public string name;
            public long score;
            public DateTime date;
            public string startLevel;
            public string endLevel;

            public Entry(string name, long score, string startLevel, string endLevel, DateTime date)
            {
                this.name = name;
                this.score = score;
                this.date = date;
                this.startLevel = startLevel;
                this.endLevel = endLevel;
            }
        }

        public const int MaxEntries = 20;

        /// <summary>
        /// Rank of the entry CheckEntry last inserted, or -1 when it was rejected.
        /// </summary>
        public int lastIndex = -1;

        private string FileName = "scores.dat";

        private List<Entry> entries = new List<Entry>();

        public ScoreTable(Game1 g)
        {
            game = g;
        }

        /// <summary>
        /// Walks up from the bottom past every lower score, so an equal score lands below existing
        /// ones. Example: with scores 500, 300, 300, a new 400 gets index 1 and a new 300 gets
        /// index 3. A full table whose last score equals the new one also rejects it, because the
        /// walk stops at index 20.
        /// </summary>
        public bool CheckEntry(Entry e)
        {
            if (entries.Count > 0)
            {
                // Quick rejection when the table is full and its lowest score beats the newcomer.
                if (entries.Count == MaxEntries && entries[entries.Count - 1].score >
                    e.score)
                {
                    lastIndex = -1;
                    return false;
                }
                else
                {
                    int i = entries.Count;
                    while (i > 0 && entries[i - 1].score < e.score) i--;

                    if (i < MaxEntries)
                    {
                        entries.Insert(i, e);
                        // Inserting into a full table pushes the count to 21, so the lowest entry
                        // drops off.
                        if (entries.Count > MaxEntries)
                            entries.Remove(entries[entries.Count - 1]);

                        lastIndex = i;
                        return true;
                    }
                    else
                    {
                        lastIndex = -1;
                        return false;
                    }
                }
            }
            else
            {
                // The first entry of an empty table always takes rank 0.
                entries.Add(e);
                lastIndex = entries.Count - 1;
                return true;
            }
        }

        public void LoadFromFile(StorageDevice device)
        {
            if (device == null) return;
            if (!device.IsConnected) return;

            // Blocks until the container opens. The wait handle is closed once the container has
            // been retrieved.
            IAsyncResult result = device.BeginOpenContainer("Cataboom", null, null);
            result.AsyncWaitHandle.WaitOne();

            StorageContainer container = device.EndOpenContainer(result);
            result.AsyncWaitHandle.Close();

            try
            {
                using (Stream inStream = container.OpenFile(FileName, FileMode.Open))
                using (var reader = new BinaryReader(inStream))
                {
                    LoadData(reader);

                    // The trailer is read only if bytes remain, so a file holding just the entries
                    // still loads.
                    if (inStream.Position < inStream.Length)
                        LoadAdditionalData(reader);
                }
            }
            catch (Exception)
            {
            }

            container.Dispose();
        }

        enum ChunkTag
        {
            UnlockedTier=1,
        }

        private void LoadData(BinaryReader reader)
        {
            // SaveData writes this as 1. It must be consumed to reach the count.
            int ver = reader.ReadInt32();

            int cnt = reader.ReadInt32();
            var loaded = new List<Entry>();
            for (int i = 0; i < cnt; i++)
            {
                string name = reader.ReadString();
                long score = reader.ReadInt64();

                string startLevel = reader.ReadString();
                string endLevel = reader.ReadString();

                // Dates are stored as DateTime ticks and rebuilt from them.
                long date = reader.ReadInt64();

                loaded.Add(new Entry(name, score, startLevel, endLevel, new DateTime(date)));
            }
            // Replaced only once every entry has been read, so a cut-short file leaves the table
            // as it was.
            entries.Clear();
            entries.AddRange(loaded);
        }

        void LoadAdditionalData(BinaryReader reader)
        {
            // Only the UnlockedTier tag is recognised. Any other tag is read and ignored.
            var tag = reader.ReadInt32();
            if (tag == (int)ChunkTag.UnlockedTier) 
                game.UnlockedTier = reader.ReadInt32();
        }

        public void SaveToFile(StorageDevice device)
        {
            if (device == null) return;
            if (!device.IsConnected) return;

            IAsyncResult result = device.BeginOpenContainer("Cataboom", null, null);
            result.AsyncWaitHandle.WaitOne();

            StorageContainer container = device.EndOpenContainer(result);
            result.AsyncWaitHandle.Close();

            try
            {
                // FileMode.Create replaces any existing file.
                using (Stream outStream = container.OpenFile(FileName, FileMode.Create))
                using (var writer = new BinaryWriter(outStream))
                {
                    // The write order mirrors LoadFromFile: entries first, then the tagged
                    // trailer.
                    SaveData(writer);
                    SaveAdditionalData(writer);
                }
            }
            catch (Exception)
            {
            }

            container.Dispose();
        }

        private void SaveData(BinaryWriter writer)
        {
            int ver = 1;
            writer.Write(ver);

            // The count comes before the entries so LoadData knows how many to read.
            writer.Write(entries.Count);

            foreach (var e in entries)
            {
                writer.Write(e.name);
                writer.Write(e.score);
                writer.Write(e.startLevel);
                writer.Write(e.endLevel);
                writer.Write(e.date.Ticks);
            }
        }

        void SaveAdditionalData(BinaryWriter writer)
        {
            writer.Write((int)ChunkTag.UnlockedTier);
            writer.Write(game.UnlockedTier);
        }

        /// <summary>
        /// Returns the live list, so callers see and can change the table itself.
        /// </summary>
        public List<Entry> Entries { get { return entries; } }
    }
}
