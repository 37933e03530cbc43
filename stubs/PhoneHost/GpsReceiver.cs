// Stands for the phone's GPS: the fix is the location "latitude,longitude" set for it; with none
// set there is no fix, as on a phone that has none.
using System.Globalization;
using Microsoft.Maui.Devices.Sensors;

namespace PhoneHost;

class GpsReceiver(string location) : IGeolocation
{
    public bool IsListeningForeground => false;

    public bool IsEnabled => !string.IsNullOrEmpty(location);

    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged { add { } remove { } }

    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }

    public Task<Location> GetLastKnownLocationAsync() => throw new NotSupportedException();

    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
    {
        if (!IsEnabled)
            return Task.FromResult<Location>(null);
        var parts = location.Split(',');
        return Task.FromResult(new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
    }

    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => throw new NotSupportedException();

    public void StopListeningForeground() => throw new NotSupportedException();
}
