/*
 * Checks that a User read through a logged-on session gets its name and rights map, and that an
 * unknown id throws KeyNotFoundException. Each test opens its log-on through TestSession.Start and
 * disposes it at the end.
 */
namespace Tallatix.Tests
{
    using System.Collections.Generic;
    using Tallatix.BusinessComponents.Environment.Objects.Pro;
    using Xunit;

    public class UserTests
    {
        [Fact]
        public void User_LoadsTheNameAndTheRights()
        {
            using (LogOnPro logOn = TestSession.Start())
            {
                logOn.LogOn("anna", "anna1");
                // ReadRights uses logOn.CompanyId, so a company must be selected first.
                logOn.SelectCompany(1);
                User user = new User();

                user.Init(logOn.UserId);
                user.ReadRights(logOn.CompanyId);

                Assert.Equal("anna", user.Name);
                Assert.Equal(new Dictionary<int, int> { { 1, 1 }, { 2, 0 } }, user.MapRights);
            }
        }

        [Fact]
        public void User_RefusesAnUnknownId()
        {
            using (LogOnPro logOn = TestSession.Start())
            {
                // Starts the database without logging on, since Init only needs an id.
                logOn.StartDatabase();
                Assert.Throws<KeyNotFoundException>(() => new User().Init(99));
            }
        }
    }
}
