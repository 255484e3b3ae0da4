using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using Xunit;

namespace IXVEVO.Utility.Tests
{
    public class PersistenceTests
    {
        /// <summary>
        /// Both the deserialization constructor and GetObjectData delegate to SerializationUtil,
        /// which is the pattern under test here.
        /// </summary>
        [Serializable]
        public class Volume : ISerializable
        {
            public string Name;
            public I18NString Label;
            public int Size;
            /// <summary>
            /// With Cloneable, the field is kept only when the context state is Clone. Cache lacks
            /// it and is dropped in every case.
            /// </summary>
            [NonSerialized, Cloneable]
            public string Owner;
            [NonSerialized]
            public string Cache;

            public Volume()
            {
            }

            protected Volume(SerializationInfo info, StreamingContext context)
            {
                SerializationUtil.Deserialize(info, context, this);
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                SerializationUtil.Serialize(info, context, this);
            }
        }

        private static Volume Copy(Volume volume, StreamingContextStates state)
        {
            // The state given here reaches SerializationUtil through the StreamingContext and
            // decides whether Owner survives.
            BinaryFormatter formatter = new BinaryFormatter(null, new StreamingContext(state));
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, volume);
            // The stream must be rewound, or Deserialize would start reading at its end.
            stream.Position = 0;
            return (Volume)formatter.Deserialize(stream);
        }

        [Fact]
        public void StateFileEntriesAreSavedLoadedFoundAndDeleted()
        {
            string file = Path.Combine(TestMachine.NewFolder(), "state.xml");
            Assert.False(StateFileEntry.ContainsEntry(file, "Replication"));

            // For a name not in the file, LoadEntry returns a new element that can be filled and
            // saved, not null.
            XmlElement entry = StateFileEntry.LoadEntry(file, "Replication");
            entry.SetAttribute("Target", "server2");
            entry.AppendChild(new Credentials("Replication", "repl", "p@ss").ToXml(entry.OwnerDocument));
            StateFileEntry.SaveEntry(file, entry);
            XmlElement other = StateFileEntry.LoadEntry(file, "Other");
            StateFileEntry.SaveEntry(file, other);

            Assert.True(StateFileEntry.ContainsEntry(file, "Replication"));
            XmlElement loaded = StateFileEntry.LoadEntry(file, "Replication");
            Assert.Equal("server2", loaded.GetAttribute("Target"));
            Assert.Equal("p@ss", Credentials.FromXml(loaded, "Replication").Password);
            Assert.Equal("1.0.0.0", loaded.GetAttribute("version"));

            // the credentials stand encrypted in the file
            string text = File.ReadAllText(file);
            Assert.DoesNotContain("p@ss", text);
            Assert.DoesNotContain("repl", text);
            Assert.Contains("EncryptedData", text);

            StateFileEntry.DeleteEntry(file, "Replication");
            Assert.False(StateFileEntry.ContainsEntry(file, "Replication"));
            Assert.True(StateFileEntry.ContainsEntry(file, "Other"));
        }

        [Fact]
        public void ObjectsAreCopiedAndWrittenToAndReadFromFiles()
        {
            List<string> list = new List<string> { "a", "b" };
            List<string> copy = SerializationUtil.CreateCopy(list);
            Assert.Equal(list, copy);
            Assert.NotSame(list, copy);

            string file = Path.Combine(TestMachine.NewFolder(), "object.bin");
            SerializationUtil.SerializeToFile(new HostInfo("server1", Guid.NewGuid(), false), file);
            Assert.Equal("server1", ((HostInfo)SerializationUtil.DeserializeFromFile(file)).Name);
        }

        [Fact]
        public void SerializableClassesKeepTheirFieldsAndCloneableFieldsOnlyWhenCloned()
        {
            // The string converts implicitly to I18NString.
            Volume volume = new Volume { Name = "data", Label = "Data volume", Size = 10, Owner = "admin", Cache = "x" };

            Volume stored = Copy(volume, StreamingContextStates.All);
            Assert.Equal("data", stored.Name);
            Assert.Equal("Data volume", stored.Label.ToString());
            Assert.Equal(10, stored.Size);
            Assert.Null(stored.Owner);

            Volume cloned = Copy(volume, StreamingContextStates.Clone);
            Assert.Equal("admin", cloned.Owner);
            Assert.Null(cloned.Cache);
        }

        [Fact]
        public void AFieldMissingFromOlderDataIsLeftUnassignedAndLogged()
        {
            List<LogEventArgs> entries = new List<LogEventArgs>();
            LogEventHandler record = (sender, e) => entries.Add(e);
            LogManager.LogEvent += record;
            try
            {
                // This mimics data written before Size existed: there is no Size entry, and Label
                // is a plain string.
                SerializationInfo older = new SerializationInfo(typeof(Volume), new FormatterConverter());
                older.AddValue("Name", "data");
                older.AddValue("Label", "a label from before I18NString");
                // Size starts at 7 to show that a missing field keeps its current value rather
                // than being zeroed.
                Volume volume = new Volume { Size = 7 };

                SerializationUtil.Deserialize(older, new StreamingContext(StreamingContextStates.All), volume);

                Assert.Equal("data", volume.Name);
                Assert.Equal("a label from before I18NString", volume.Label.ToString());
                Assert.False(volume.Label.IsLocalizable);
                Assert.Equal(7, volume.Size);
                Assert.Contains(entries, e => e.Message.StartsWith("Unable to deserialize field 'Volume.Size' (version=1.0.0.0)"));
            }
            finally
            {
                LogManager.LogEvent -= record;
            }
        }
    }
}
