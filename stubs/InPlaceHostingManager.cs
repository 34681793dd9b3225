// Stand-in for the ClickOnce runtime (System.Deployment), which Mono ships empty. It reads the
// deployment manifest from the server as ClickOnce would, and installs nothing.
using System.ComponentModel;
using System.Net;
using System.Xml;

namespace System.Deployment.Application
{
	public class InPlaceHostingManager
	{
		private readonly Uri deploymentManifest;

		private XmlDocument manifest;

		public event EventHandler<GetManifestCompletedEventArgs> GetManifestCompleted;

		public event EventHandler<DownloadApplicationCompletedEventArgs> DownloadApplicationCompleted;

		public InPlaceHostingManager(Uri deploymentManifest, bool launchInHostProcess)
		{
			this.deploymentManifest = deploymentManifest;
		}

		public void GetManifestAsync()
		{
			var client = new WebClient();
			// WebClient raises this on the caller's synchronization context, as ClickOnce does.
			client.DownloadStringCompleted += (sender, e) =>
			{
				var error = e.Error;
				if (error == null)
				{
					try
					{
						var document = new XmlDocument();
						document.LoadXml(e.Result);
						this.manifest = document;
					}
					catch (XmlException exception)
					{
						error = exception;
					}
				}
				client.Dispose();
				this.GetManifestCompleted?.Invoke(this, new GetManifestCompletedEventArgs(error));
			};
			client.DownloadStringAsync(this.deploymentManifest);
		}

		/// <summary>
		/// grantApplicationTrust is ignored, and only a read manifest is checked; the real class
		/// also checks trust and platform requirements and throws when they are not met.
		/// </summary>
		public void AssertApplicationRequirements(bool grantApplicationTrust)
		{
			if (this.manifest == null)
			{
				throw new InvalidOperationException("The deployment manifest has not been read.");
			}
		}

		/// <summary>
		/// Completion is always posted with no error, whereas real ClickOnce reports download
		/// failures here.
		/// </summary>
		public void DownloadApplicationAsync()
		{
			AsyncOperationManager.CreateOperation(null).PostOperationCompleted(
				state => this.DownloadApplicationCompleted?.Invoke(this, new DownloadApplicationCompletedEventArgs(null)), null);
		}
	}

	public class GetManifestCompletedEventArgs : AsyncCompletedEventArgs
	{
		internal GetManifestCompletedEventArgs(Exception error) : base(error, false, null)
		{
		}
	}

	public class DownloadApplicationCompletedEventArgs : AsyncCompletedEventArgs
	{
		internal DownloadApplicationCompletedEventArgs(Exception error) : base(error, false, null)
		{
		}
	}
}
