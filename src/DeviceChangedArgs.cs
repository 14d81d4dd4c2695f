/*
 * Immutable wrapper that carries the affected Device to DeviceChanged, DeviceAdded and
 * DeviceRemoved handlers.
 */
namespace ElvaTia
{
    public class DeviceChangedArgs
    {
        private Device _device;

        public Device device
        {
            get { return _device; }
        }

        public DeviceChangedArgs(Device aDevice)
        {
            _device = aDevice;
        }
    }
}
