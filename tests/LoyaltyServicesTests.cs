/*
 * Tests the loyalty services one at a time against the local server and the settings written by
 * the base class: input validation, scan-rule extraction, guest lookup, promocode checks and
 * attaching a guest to an order. Several tests dispose the server partway through. After that, a
 * failed request must show up as an Error status, not as a not-found result.
 */
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Models.Configs;
using Plugin.App.Services;
using Serilog;
using Xunit;

namespace Tests
{
    public class LoyaltyServicesTests : ServerTest
    {
        [Fact]
        public void ValidateServiceRules()
        {
            var validate = new ValidateService(ConfigService);
            Assert.True(validate.Card("1234567"));
            // Seven digits pass as a card and five do not, under the rules the service reads
            // through ConfigService.
            Assert.False(validate.Card("12345"));
            Assert.True(validate.Phone("+79991112233"));
            Assert.False(validate.Phone("69991112233"));
            Assert.True(validate.QuickCheckin("QC1234567"));
            Assert.False(validate.QuickCheckin("1234567"));
        }

        [Fact]
        public void UseScanRuleTakesGroupOrMatchElseLeavesTheValue()
        {
            // A rule with a capture group yields group 1, and a rule without one yields the whole
            // match. Both give 123 here.
            Assert.Equal("123", "ID123;".UseScanRule(new SailPlayPluginConfig { ScanRule = "ID([0-9]+)" }));
            Assert.Equal("123", "ID123;".UseScanRule(new SailPlayPluginConfig { ScanRule = "[0-9]+" }));
            // When nothing matches, or the rule is empty, the scanned text comes back unchanged.
            Assert.Equal("abc", "abc".UseScanRule(new SailPlayPluginConfig { ScanRule = "[0-9]+" }));
            Assert.Equal("abc", "abc".UseScanRule(new SailPlayPluginConfig { ScanRule = "" }));
        }

        [Fact]
        public void SailPlayUserServiceFindsGuestsByCardAndPhone()
        {
            var users = new SailPlayUserService(ConfigService, Log.Logger);
            Assert.Equal("Анна", users.GetUserData("1234567").FirstName);
            // A phone number with a leading 8 still resolves to the guest with Id 101.
            Assert.Equal(101, users.GetUserDataByPhone("89991112233").Id);
            // An unknown card gives Failed, which differs from the Error returned once the server
            // is gone.
            Assert.Equal(ResponceStatus.Failed, users.GetUserData("7654321").Status);
            Server.Dispose();
            Assert.Equal(ResponceStatus.Error, users.GetUserData("1234567").Status);
        }

        [Fact]
        public void OrderPromocodeServiceChecksAndAddsCodes()
        {
            var promocodes = new OrderPromocodeService(ConfigService, Host, Log.Logger);
            Assert.Equal(PromocodeStatus.Ok, promocodes.CheckPromocode("SALE10"));
            Assert.Equal(PromocodeStatus.NotAvailable, promocodes.CheckPromocode("WINTER5"));
            Assert.Equal(PromocodeStatus.NotFound, promocodes.CheckPromocode("NOPE"));

            promocodes.AddPromocode(Order, "SALE10");
            // Adding a code stores it in the order's external data under PromocodeKey.
            Assert.Equal("SALE10", Host.TryGetOrderExternalDataByKey(Order, OrderPromocodeService.PromocodeKey));

            Server.Dispose();
            Assert.Equal(PromocodeStatus.Error, promocodes.CheckPromocode("SALE10"));
        }

        [Fact]
        public void OrderUserServiceAddsTheGuestToTheOrder()
        {
            var orderUsers = new OrderUserService();
            Assert.False(orderUsers.OrderHasClient(Order, Host));
            orderUsers.AddUser(Order, new UserData { Id = 101 }, CheckInType.Card, Host);
            Assert.True(orderUsers.OrderHasClient(Order, Host));
        }
    }
}
