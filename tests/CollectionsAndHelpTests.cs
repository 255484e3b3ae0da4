using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace IXVEVO.Utility.Tests
{
    public class CollectionsAndHelpTests
    {
        [Fact]
        public void ACovariantListShowsItsItemsAsTheWiderType()
        {
            List<HPArgumentException> real = new List<HPArgumentException> { new HPArgumentException("a") };
            CovariantWrapperList<HPException, HPArgumentException> wide = new CovariantWrapperList<HPException, HPArgumentException>(real);
            HPArgumentException b = new HPArgumentException("b");

            wide.Add(b);
            Assert.Equal(new[] { "a", "b" }, wide.Select(e => e.Message).ToArray());
            Assert.Equal(1, wide.IndexOf(b));
            Assert.Contains(b, wide);
            HPException[] copy = new HPException[2];
            wide.CopyTo(copy, 0);
            Assert.Same(b, copy[1]);
            Assert.True(wide.Remove(b));
            // Remove through the wrapper removes from the wrapped list, so real is back to its one
            // item.
            Assert.Single(real);
            // IList.Add returns the new index; after the Remove one item is left, so b lands at 1.
            Assert.Equal(1, ((IList)wide).Add(b));
            Assert.Same(b, ((IList)wide)[1]);

            // An item of the wider type that is not an HPArgumentException is refused with
            // HPArgumentException, not InvalidCastException.
            HPArgumentException refused = Assert.Throws<HPArgumentException>(() => wide.Add(new HPException("not an argument exception")));
            Assert.Contains("Unable to cast", refused.Message);

            // a null item is kept and found as null
            wide.Add(null);
            Assert.Null(wide[2]);
            Assert.Equal(2, wide.IndexOf(null));
            Assert.Equal(3, wide.ToArray().Length);
        }

        [Fact]
        public void HelpIsRaisedWithItsKeywordAndOnlyLoggedWithoutOne()
        {
            List<string> keywords = new List<string>();
            List<string> logged = new List<string>();
            HelpInvokedEventHandler onHelp = e => keywords.Add(e.HelpKeyword);
            LogEventHandler onLog = (sender, e) => logged.Add(e.Message);
            // HelpInvoked and LogEvent are static, so the handlers are removed in finally to keep
            // them out of other tests.
            HelpSystem.HelpInvoked += onHelp;
            LogManager.LogEvent += onLog;
            try
            {
                HelpSystem.InvokeHelp("quotas");
                // An empty keyword raises no HelpInvoked; it is only logged.
                HelpSystem.InvokeHelp("");
            }
            finally
            {
                HelpSystem.HelpInvoked -= onHelp;
                LogManager.LogEvent -= onLog;
            }

            Assert.Equal(new[] { "quotas" }, keywords);
            Assert.Contains("Attempted to launch help with an empty or null keyword", logged);
        }

        [Fact]
        public void ADomainIsTakenFromTheFrontOfAUserName()
        {
            string username, domain;
            UserImpersonation.ExtractDomain(@"CORP\admin", out username, out domain);
            Assert.Equal("admin", username);
            Assert.Equal("CORP", domain);

            UserImpersonation.ExtractDomain("admin", out username, out domain);
            Assert.Equal("admin", username);
            // With no backslash the domain is an empty string, not null.
            Assert.Equal(string.Empty, domain);
        }
    }
}
