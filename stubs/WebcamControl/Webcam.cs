// Stand-in for the WebcamControl preview control (namespace WebcamControl), written from
// MainWindow.setupCamera/showCamera/hideCamera: it holds the device name, capture folders and
// formats; StartCapture fails, as the real control does, when the named device is not present (the
// kiosk then shows CameraError.png), otherwise shows the device as the preview; StopCapture clears it.
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Expression.Encoder.Devices;

namespace WebcamControl
{
    public enum VideoFormat
    {
        AVI
    }

    public class Webcam : UserControl
    {
        public string VideoDevice { get; set; }
        public string VideoDirectory { get; set; }
        public string ImageDirectory { get; set; }
        public VideoFormat VidFormat { get; set; }
        public System.Drawing.Imaging.ImageFormat PictureFormat { get; set; }

        public void StartCapture()
        {
            if (!EncoderDevices.FindDevices(EncoderDeviceType.Video).Any(d => d.Name == VideoDevice))
                throw new InvalidOperationException("Video device not found: " + VideoDevice);
            if (!Directory.Exists(VideoDirectory) || !Directory.Exists(ImageDirectory))
                throw new DirectoryNotFoundException("Capture folder not found");
            Content = new TextBlock { Text = VideoDevice };
        }

        public void StopCapture()
        {
            Content = null;
        }
    }
}
