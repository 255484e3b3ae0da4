using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using Xunit;

namespace IXVEVO.Utility.Tests
{
    public class CredentialsAndExceptionTests
    {
        /// <summary>
        /// Appends one child per credentials in the order given; FromXml(entry) returns them in
        /// that order.
        /// </summary>
        private static XmlElement Entry(params Credentials[] credentials)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement entry = doc.CreateElement("Entry");
            doc.AppendChild(entry);
            foreach (Credentials c in credentials)
            {
                entry.AppendChild(c.ToXml(doc));
            }
            return entry;
        }

        [Fact]
        public void CredentialsComeBackFromXmlByLookupKeyOrAll()
        {
            HostInfo host = new HostInfo("server1", Guid.NewGuid(), true);
            XmlElement entry = Entry(new Credentials("Sql", "sa", "s3cret"),
                new CredentialsExtended("Exchange", "admin", "pw", host, CredentialsExtended.ApplicationType.Exchange, CredentialsExtended.CredentialsState.OK, "Exchange server"));

            // The key is matched without regard to case, and the result keeps the key as it was
            // stored.
            Credentials sql = Credentials.FromXml(entry, "SQL");
            Assert.Equal("Sql", sql.CredentialsLookupKey);
            Assert.Equal("sa", sql.Username);
            Assert.Equal("s3cret", sql.Password);
            Assert.Equal("pw", Credentials.FromXml(entry, "exchange").Password);

            IList<Credentials> all = Credentials.FromXml(entry);
            Assert.Equal(2, all.Count);
            // Equality and hashing look only at the lookup key, ignoring case; username, password
            // and subclass do not count.
            Assert.True(all[1].Equals(new Credentials("EXCHANGE", null, null)));
            Assert.Contains(new Credentials("SQL", null, null), new HashSet<Credentials>(all));
            Assert.False(sql.Equals(null));
            Assert.False(sql.Equals("Sql"));

            // An unknown key throws an HPException whose message names the key in quotes.
            HPException missing = Assert.Throws<HPException>(() => Credentials.FromXml(entry, "Replication"));
            Assert.Contains("'Replication'", missing.Message);
        }

        [Fact]
        public void AnExceptionComesBackFromXmlWithItsInnerExceptionDataAndLocalizableMessage()
        {
            HPException inner = new HPArgumentException("bad path");
            inner.Data["Path"] = "C:\\Shares";
            // The format string is built from the localizable constant, so the result stays
            // localizable after the round trip.
            HPException outer = new CredentialsException(I18NString.Format(CredentialsException.badPasswordOrUserName + " ({0})", "admin"), inner);
            outer.Data["Host"] = "server1";
            outer.HelpLink = "help.htm";

            XmlDocument doc = new XmlDocument();
            HPException copy = HPException.FromXml(outer.ToXml(doc, "Exception"));

            Assert.Equal("An invalid username/password was specified. (admin)", copy.Message);
            Assert.True(copy.IsMessageLocalizable);
            Assert.Equal("server1", copy.Data["Host"]);
            Assert.Equal("help.htm", copy.HelpLink);
            Assert.Equal(outer.HResult, copy.HResult);
            Assert.Equal("bad path", copy.InnerException.Message);
            // A message given as a plain string is not localizable, and FromXml keeps that per
            // exception.
            Assert.False(((HPException)copy.InnerException).IsMessageLocalizable);
            Assert.Equal("C:\\Shares", copy.InnerException.Data["Path"]);
            // Each exception keeps its own Data; the inner entries are not merged into the outer.
            Assert.False(copy.Data.Contains("Path"));

            // the inner exception's localizable message stays its own
            HPException plain = new HPException("Quota not set", new HPException((I18NString)"Disk full"));
            copy = HPException.FromXml(plain.ToXml(doc, "Exception"));
            Assert.Equal("Quota not set", copy.Message);
            Assert.Equal("Disk full", copy.InnerException.Message);
        }

        [Fact]
        public void ExceptionsSurviveBinarySerialization()
        {
            CredentialsException credentials = new CredentialsException(CredentialsException.insufficientRights, new HPUnsupportedException("no"));
            credentials.CredentialsLookupKey = "Sql";
            credentials.DisplayName = I18NString.FromNativeString("SQL Server");
            HPException[] exceptions = { credentials, new HPArgumentNullException("x"), new HPArgumentOutOfRangeException(I18NString.Format("{0} out of range", 5)), new HPNotImplementedException() };

            foreach (HPException exception in exceptions)
            {
                MemoryStream stream = new MemoryStream();
                // Every exception type must survive BinaryFormatter with its message and its
                // localizable flag.
                new BinaryFormatter().Serialize(stream, exception);
                stream.Position = 0;
                HPException copy = (HPException)new BinaryFormatter().Deserialize(stream);

                Assert.IsType(exception.GetType(), copy);
                Assert.Equal(exception.Message, copy.Message);
                Assert.Equal(exception.IsMessageLocalizable, copy.IsMessageLocalizable);
            }

            // CreateCopy must keep the CredentialsException fields and the inner exception, not
            // just the message.
            CredentialsException credentialsCopy = SerializationUtil.CreateCopy(credentials);
            Assert.Equal("Sql", credentialsCopy.CredentialsLookupKey);
            Assert.Equal("SQL Server", credentialsCopy.DisplayName.ToString());
            Assert.Equal("no", credentialsCopy.InnerException.Message);
        }
    }
}
