/*
 * Requests the device location once at best accuracy with a ten-second limit and returns null if
 * the request throws. Static fields track the latest request's cancellation source and whether a
 * lookup is running, so CancelRequest can stop it.
 */
using Microsoft.Maui.Devices.Sensors;

namespace WelleMex.Utils;

public class GPS
{
    private static CancellationTokenSource _cancelTokenSource;
    private static bool _isCheckingLocation;

    public static async Task<Location> GetCurrentLocation()
    {
        var cancelTokenSource = new CancellationTokenSource();
        try
        {
            _isCheckingLocation = true;

            GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));

            _cancelTokenSource = cancelTokenSource;

            return await Geolocation.Default.GetLocationAsync(request, cancelTokenSource.Token);

        }
        catch (Exception ex)
        {
            // Unable to get location
        }
        finally
        {
            // Only the request that started last clears the flag, so one still pending can be
            // cancelled.
            if (_cancelTokenSource == cancelTokenSource)
                _isCheckingLocation = false;
        }

        return null;
    }

    /// <summary>
    /// Cancels only the latest request, and only while it runs; the sources of earlier overlapping
    /// requests have been overwritten and can't be cancelled.
    /// </summary>
    public void CancelRequest()
    {
        if (_isCheckingLocation && _cancelTokenSource != null && !_cancelTokenSource.IsCancellationRequested)
            _cancelTokenSource.Cancel();
    }
}
