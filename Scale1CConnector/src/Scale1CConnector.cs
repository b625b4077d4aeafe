/*
 * Wraps a scale driver reached over COM IDispatch in an API that returns driver codes as
 * ScaleResult objects, plus a service that serialises calls to it. On its first call, any entry
 * point of Scale1CApi creates the driver object, casts it to IScale1CC, loads device settings and
 * enables the device. Later calls reuse that interface and re-enable the device if it is off.
 * Scale1CService owns one Scale1CApi and locks on it around every call, so sync and async callers
 * take turns on one driver instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Scale1CConnector
{
    /// <summary>
    /// Because the interface is IDispatch-only, calls are late-bound by member name, so these names
    /// must match the driver's own.
    /// </summary>
    [ComImport, Guid("DCD43EE8-B38D-11D3-9DE1-0000E8DBEDCE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IScale1CC
    {
        /// <summary>
        /// Driver methods return integer result codes, marshalled as 32-bit ints.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        int LoadDevicesSettings();

        [return: MarshalAs(UnmanagedType.I4)]
        int ShowProperties();

        [return: MarshalAs(UnmanagedType.I4)]
        int ReadWeight();

        double Weight { get; set; }

        bool DeviceEnabled { get; set; }
    }

    public class Scale1CApi
    {
        /// <summary>
        /// Kept apart from _scaleInterface so that if the cast fails, the next call retries the
        /// cast on the same object instead of creating another.
        /// </summary>
        private Scale1C54 _connector;
        /// <summary>
        /// Null means setup has not finished. Every entry point checks it first.
        /// </summary>
        private IScale1CC _scaleInterface;

        public ScaleResult ShowProperties()
        {
            try
            {
                if (_scaleInterface == null)
                {
                    if (_connector == null)
                    {
                        _connector = new Scale1C54();
                    }
                    _scaleInterface = (IScale1CC)_connector;

                    // _scaleInterface is already assigned here, so if this call throws, later
                    // calls skip settings loading and go straight to the enable check.
                    _scaleInterface.LoadDevicesSettings();
                    _scaleInterface.DeviceEnabled = true;
                }

                // Checked on every call, so a device switched off between calls is turned back on
                // before the driver is used.
                if (!_scaleInterface.DeviceEnabled)
                {
                    _scaleInterface.DeviceEnabled = true;
                }

                int result = _scaleInterface.ShowProperties();
                // A driver code of 0 gives Success true and Result 0. A code of 5 gives Success
                // false and Result 5.
                return new ScaleResult(result == 0, result);
            }
            catch (Exception)
            {
                // -1 is reported for any exception, including a failed creation or cast, and
                // stands apart from the codes the driver returns.
                return new ScaleResult(false, -1);
            }
        }

        /// <summary>
        /// Returns only the driver's code. The measured value is then read from the driver's Weight
        /// property.
        /// </summary>
        public ScaleResult ReadWeight()
        {
            try
            {
                if (_scaleInterface == null)
                {
                    if (_connector == null)
                    {
                        _connector = new Scale1C54();
                    }
                    _scaleInterface = (IScale1CC)_connector;

                    _scaleInterface.LoadDevicesSettings();
                    _scaleInterface.DeviceEnabled = true;
                }

                if (!_scaleInterface.DeviceEnabled)
                {
                    _scaleInterface.DeviceEnabled = true;
                }

                int result = _scaleInterface.ReadWeight();
                return new ScaleResult(result == 0, result);
            }
            catch (Exception)
            {
                return new ScaleResult(false, -1);
            }
        }

        /// <summary>
        /// Gives 0 when the driver answers ReadWeight with a nonzero code or throws; ReadWeight's
        /// result tells the caller why there is no reading.
        /// </summary>
        public double Weight
        {
            // Triggers its own ReadWeight on each get, so every read asks the driver for a fresh
            // value.
            get
            {
                try
                {
                    if (_scaleInterface == null)
                    {
                        if (_connector == null)
                        {
                            _connector = new Scale1C54();
                        }
                        _scaleInterface = (IScale1CC)_connector;
                        _scaleInterface.LoadDevicesSettings();
                    }

                    if (!_scaleInterface.DeviceEnabled)
                    {
                        _scaleInterface.DeviceEnabled = true;
                    }

                    int result = _scaleInterface.ReadWeight();
                    if (result == 0)
                    {
                        return _scaleInterface.Weight;
                    }
                    return 0;
                }
                catch
                {
                    return 0;
                }
            }
        }

        public double FromVSBinding()
        {
            return 0;
        }
    }

    /// <summary>
    /// Scale1CApi sets Success exactly when Result is 0.
    /// </summary>
    public class ScaleResult
    {
        public ScaleResult(bool success, int result)
        {
            Success = success;
            Result = result;
        }

        public bool Success { get; set; }
        public int Result { get; set; }
    }

    public interface IScale1CService
    {
        Task<ScaleResult> ShowPropertiesAsync();
        Task<ScaleResult> ReadWeightAsync();
        ScaleResult ShowProperties();
        ScaleResult ReadWeight();
        double Weight { get; }
    }

    public class Scale1CService : IScale1CService
    {
        /// <summary>
        /// Also serves as the lock object for every member below.
        /// </summary>
        private readonly Scale1CApi _scaleApi;

        public Scale1CService()
        {
            _scaleApi = new Scale1CApi();
        }

        public Task<ScaleResult> ShowPropertiesAsync()
        {
            // Runs on a thread-pool thread. Every call takes the lock on the one shared Scale1CApi,
            // so overlapping calls never reach the lazy setup or the driver at the same time.
            return Task.Factory.StartNew(() => { lock (_scaleApi) return _scaleApi.ShowProperties(); });
        }

        public Task<ScaleResult> ReadWeightAsync()
        {
            return Task.Factory.StartNew(() => { lock (_scaleApi) return _scaleApi.ReadWeight(); });
        }

        public ScaleResult ShowProperties()
        {
            // Takes the same lock as the async versions, so it waits for any pending async call.
            lock (_scaleApi) return _scaleApi.ShowProperties();
        }

        public ScaleResult ReadWeight()
        {
            lock (_scaleApi) return _scaleApi.ReadWeight();
        }

        /// <summary>
        /// Locked like the others, because the getter runs setup and a driver ReadWeight of its
        /// own.
        /// </summary>
        public double Weight { get { lock (_scaleApi) return _scaleApi.Weight; } }
    }
}
