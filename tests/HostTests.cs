using System;
using System.Collections.Generic;
using System.Net;
using Xunit;

namespace IXVEVO.Utility.Tests
{
    public class HostTests
    {
        [Fact]
        public void LocalHostNamesResolveAndLocalhostIsThisHost()
        {
            string local = DnsUtilities.LocalHostName();
            Assert.Equal(DnsUtilities.ResolveFQDN(Environment.MachineName), local);
            Assert.Equal(local, SystemDetails.GetLocalHostName());
            Assert.Equal(local, DnsUtilities.ResolveFQDN("localhost"));
            // The loopback address resolves to this machine's addresses.
            Assert.Equal(Dns.GetHostEntry(Environment.MachineName).AddressList.Length, DnsUtilities.ResolveToIPAddressList("127.0.0.1").Count);

            Assert.True(DnsUtilities.TheseAreTheSameHost("localhost", "127.0.0.1"));
            Assert.True(DnsUtilities.TheseAreTheSameHost("LOCALHOST", "localhost"));
            // A name that cannot be resolved is a different host, not an exception.
            Assert.False(DnsUtilities.TheseAreTheSameHost("localhost", "no-such-host.invalid"));
        }

        [Fact]
        public void AnUnknownNameResolvesToItselfWithNoAddress()
        {
            // A name that cannot be resolved comes back as given, in upper case.
            Assert.Equal("NO-SUCH-HOST.INVALID", SystemDetails.GetRemoteHostName("no-such-host.invalid"));
            Assert.Empty(DnsUtilities.ResolveToIPAddressList("no-such-host.invalid"));
        }

        [Fact]
        public void HostsAreEqualByTheirId()
        {
            Guid id = Guid.NewGuid();
            HostInfo a = new HostInfo("server1", id, true);
            HostInfo renamed = new HostInfo("SERVER1.example.com", id, false);

            // With an id, equality and hash use only the id; name and flag are ignored.
            Assert.True(a == renamed);
            Assert.Equal(a.GetHashCode(), renamed.GetHashCode());
            Assert.True(a != new HostInfo("server1", Guid.NewGuid(), true));
            Assert.False(a == null);
            Assert.True((HostInfo)null == null);
            Assert.Equal("server1", a.ToString());

            // hosts without an id are told apart by their names, and one may have no name yet
            Assert.False(new HostInfo("server2", Guid.Empty, false).Equals(new HostInfo("server3", Guid.Empty, false)));
            // Without an id the names decide, and the flag is still ignored.
            Assert.True(new HostInfo("server2", Guid.Empty, false) == new HostInfo("server2", Guid.Empty, true));
            // Two hosts with no id and no name are equal, so the set keeps one.
            Assert.Single(new HashSet<HostInfo> { new HostInfo(null, Guid.Empty, false), new HostInfo(null, Guid.Empty, true) });
        }
    }
}
