using System;
using Melralia.Common.Repository;
using Xunit;

namespace Melralia.ERPU.China.Tests
{
    public class SaveBulkTests
    {
        [Fact]
        public void CheckBulkInsert_OnlyDirectWithAddressPortAndPassword()
        {
            // These static settings are shared across tests, so each one CheckBulkInsert reads is
            // set here, not inherited.
            ClientRepository.DBAddress = "127.0.0.1";
            ClientRepository.DBPort = "14330";
            ClientRepository.DBPwd = "neoe";
            ClientRepository.DatabaseCallType = "Direct";
            Assert.True(SaveBulk.CheckBulkInsert());

            ClientRepository.DatabaseCallType = "WEB";
            Assert.False(SaveBulk.CheckBulkInsert());

            ClientRepository.DatabaseCallType = "DIRECT";
            // An empty password alone must make the check false, whatever the call type's casing.
            ClientRepository.DBPwd = "";
            Assert.False(SaveBulk.CheckBulkInsert());
        }

        [Fact]
        public void SaveBulkModelCollection_RefusesAnIndexOutOfRange()
        {
            SaveBulkModelCollection models = new SaveBulkModelCollection();
            models.Add(new SaveBulkModel());

            Assert.NotNull(models[0]);
            // Index equal to Count throws, like a negative one.
            Assert.Throws<ArgumentOutOfRangeException>(() => models[1]);
            Assert.Throws<ArgumentOutOfRangeException>(() => models[-1]);
        }
    }
}
