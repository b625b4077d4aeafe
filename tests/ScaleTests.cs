/*
 * Tests Scale1CService, which drives a scale driver that logs to the file named by STUB_JOURNAL
 * and reports the weight given in SCALE1C_WEIGHT. The constructor points the journal at a fresh
 * file. Dispose puts both variables back to the values read when the instance was made and then
 * deletes the file. Each result pairs a Success flag with a numeric code: 0 on success, 112 when
 * no weight is set, and -1 when the driver fails.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Scale1CConnector;
using Xunit;

namespace Tests
{
    public class ScaleTests : IDisposable
    {
        private readonly string _journal = Path.Combine(Path.GetTempPath(), "scale-" + Guid.NewGuid().ToString("N") + ".log");
        /// <summary>
        /// These values are read at construction so that Dispose can restore the process-wide
        /// variables for other tests.
        /// </summary>
        private readonly string _oldJournal = Environment.GetEnvironmentVariable("STUB_JOURNAL");
        private readonly string _oldWeight = Environment.GetEnvironmentVariable("SCALE1C_WEIGHT");

        public ScaleTests()
        {
            Environment.SetEnvironmentVariable("STUB_JOURNAL", _journal);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("STUB_JOURNAL", _oldJournal);
            Environment.SetEnvironmentVariable("SCALE1C_WEIGHT", _oldWeight);
            File.Delete(_journal);
        }

        private string Journal => File.Exists(_journal) ? File.ReadAllText(_journal) : "";

        [Fact]
        public async Task ReadWeightGivesTheWeightOnThePlatform()
        {
            Environment.SetEnvironmentVariable("SCALE1C_WEIGHT", "1.235");
            var scale = new Scale1CService();

            var result = scale.ReadWeight();
            var asyncResult = await scale.ReadWeightAsync();

            Assert.True(result.Success);
            Assert.Equal(0, result.Result);
            Assert.True(asyncResult.Success);
            // The text 1.235 comes back as the number 1.235.
            Assert.Equal(1.235, scale.Weight);
            // The journal shows that the settings are loaded and the device enabled before the
            // weight is read.
            Assert.Contains("Scale1C54.LoadDevicesSettings", Journal);
            Assert.Contains("Scale1C54.set_DeviceEnabled True", Journal);
            Assert.Contains("Scale1C54.ReadWeight enabled=True SCALE1C_WEIGHT=1.235", Journal);
        }

        [Fact]
        public void WeightIsZeroWhenTheDriverHasNoWeight()
        {
            Environment.SetEnvironmentVariable("SCALE1C_WEIGHT", null);
            var scale = new Scale1CService();

            var result = scale.ReadWeight();

            Assert.False(result.Success);
            Assert.Equal(112, result.Result);
            // A failed read leaves Weight at 0.
            Assert.Equal(0, scale.Weight);
        }

        [Fact]
        public async Task ShowPropertiesReachesTheDriver()
        {
            Environment.SetEnvironmentVariable("SCALE1C_WEIGHT", "0.5");
            var scale = new Scale1CService();

            var result = scale.ShowProperties();
            var asyncResult = await scale.ShowPropertiesAsync();

            Assert.True(result.Success);
            Assert.Equal(0, result.Result);
            Assert.True(asyncResult.Success);
            // The journal shows the properties call arrives with settings loaded and the device
            // enabled.
            Assert.Contains("Scale1C54.ShowProperties loaded=True enabled=True", Journal);
        }

        [Fact]
        public void AFaultInsideTheDriverGivesMinusOneAndZeroWeight()
        {
            // A value that is not a number makes the driver fail. The service reports this as -1
            // instead of throwing.
            Environment.SetEnvironmentVariable("SCALE1C_WEIGHT", "heavy");
            var scale = new Scale1CService();

            var result = scale.ReadWeight();

            Assert.False(result.Success);
            Assert.Equal(-1, result.Result);
            Assert.Equal(0, scale.Weight);
        }
    }
}
