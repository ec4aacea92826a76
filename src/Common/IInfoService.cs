/*
 * Exposes read-only device id, package, app version and screen size, plus readable and writable
 * clipboard text.
 */
namespace IxbeLio.Common
{
	public interface IInfoService
    {
        string DeviceId { get; }

        string PackageName { get; }

        string AppVersionName { get; }

        long AppVersionCode { get; }

        double DeviceScreenWidth { get; }
        double DeviceScreenHeight { get; }
        string ClipBoardText { get; set; }
    }
}
