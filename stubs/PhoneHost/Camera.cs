// Stands for the phone's camera: a capture returns the picture file set for it; with none set the
// capture is cancelled, as when the user backs out of the camera.
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace PhoneHost;

class Camera(string photoFile) : IMediaPicker
{
    public bool IsCaptureSupported => true;

    public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) =>
        Task.FromResult(string.IsNullOrEmpty(photoFile) ? null : new FileResult(Path.GetFullPath(photoFile)));

    public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => throw new NotSupportedException();

    public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => throw new NotSupportedException();

    public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => throw new NotSupportedException();

    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => throw new NotSupportedException();

    public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => throw new NotSupportedException();
}
