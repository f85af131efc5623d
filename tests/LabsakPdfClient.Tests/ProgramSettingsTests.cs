/*
 * Checks that ProgramSettings builds its connection string, document path and user id from the
 * registry values LabsakFixture wrote.
 */
using Microsoft.Win32;
using Xunit;

namespace LabsakPdfClient.Tests
{
    [Collection("Labsak")]
    public class ProgramSettingsTests
    {
        private readonly LabsakFixture fixture;

        public ProgramSettingsTests(LabsakFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ReadsConnectionStringDocumentPathAndUserFromTheRegistry()
        {
            ProgramSettings settings = new ProgramSettings();
            Assert.Equal("Provider=SQLOLEDB.1;Data Source=127.0.0.1;Initial Catalog=labsak_test;User Id=labora;Pwd=<password>", settings.LabSakConnectionString);
            // ServerPath is Root with a trailing slash, and the settings append Document plus a
            // backslash.
            Assert.Equal(fixture.Root + "/Document\\", settings.DocumentPath);
            Assert.False(settings.DocsInDatabase);
            Assert.Equal(LabsakFixture.UserId, settings.UserId);
        }

        [Fact]
        public void LastLoginThatIsNotANumberLeavesUserIdZero()
        {
            // The fixture is shared across the collection, so the finally block puts the numeric
            // login back for later tests.
            Registry.SetValue(LabsakFixture.LoginKey, "LastLogin", "admin");
            try
            {
                ProgramSettings settings = new ProgramSettings();
                // A login that does not parse leaves UserId at 0, while the other settings are
                // still read.
                Assert.Equal(0, settings.UserId);
                Assert.Contains("Initial Catalog=labsak_test", settings.LabSakConnectionString);
            }
            finally
            {
                Registry.SetValue(LabsakFixture.LoginKey, "LastLogin", LabsakFixture.UserId.ToString());
            }
        }
    }
}
