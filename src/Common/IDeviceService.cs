/*
 * Declares one device operation, a vibrate call with no arguments or result.
 */
namespace IxbeLio.Common
{
    public interface IDeviceService
    {
        void DoVibrate();
    }
}
