using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using log4net;
using Newtonsoft.Json;

namespace FitnessSyncerLibrary
{
	public delegate void UploadedFile(string file, string uploadId);

	// Sends the queued files one at a time on a background thread; the queue file holds them, a line each.
	public class Uploader
	{
		private static ILog log = LogManager.GetLogger("com.fitnesssyncer");

		public event UploadedFile uploadedFile;

		private string queueFile;
		private ClientToken token;
		private RefreshToken refreshToken;
		private string baseUrl;
		private List<string> extensions;
		private List<string> queue = new List<string>();

		public Uploader(FitnessSyncerAPI api, string queueFile, ClientToken token, RefreshToken refreshToken, string baseUrl, List<string> extensions) {
			this.queueFile = queueFile;
			this.token = token;
			this.refreshToken = refreshToken;
			this.baseUrl = baseUrl;
			this.extensions = extensions;
			// A sign-in or a renewal elsewhere takes effect here at once.
			api.tokenChanged += delegate(ClientToken newToken) { this.token = newToken; };
			if (File.Exists(queueFile)) {
				this.queue.AddRange(File.ReadAllLines(queueFile));
			}
			new Thread(this.run) { IsBackground = true }.Start();
		}

		public void addFile(string file) {
			lock (this.queue) {
				if (!this.extensions.Contains(Path.GetExtension(file).TrimStart('.').ToLower()) || this.queue.Contains(file)) {
					return;
				}
				this.queue.Add(file);
				this.saveQueue();
				Monitor.Pulse(this.queue);
			}
		}

		public void clearQueue() {
			lock (this.queue) {
				this.queue.Clear();
				this.saveQueue();
			}
		}

		private void saveQueue() {
			File.WriteAllLines(this.queueFile, this.queue);
		}

		private void run() {
			while (true) {
				string file;
				lock (this.queue) {
					while (this.queue.Count == 0) {
						Monitor.Wait(this.queue);
					}
					file = this.queue[0];
				}
				try {
					string uploadId = this.upload(file);
					lock (this.queue) {
						this.queue.Remove(file);
						this.saveQueue();
					}
					this.uploadedFile?.Invoke(file, uploadId);
				} catch (Exception e) {
					// The file stays queued; it is tried again after a minute or when another file comes.
					log.Warn("Could not upload " + file, e);
					lock (this.queue) {
						Monitor.Wait(this.queue, 60000);
					}
				}
			}
		}

		private string upload(string file) {
			// A file that is still being written grows; it is sent once its size holds for a second.
			long size;
			do {
				size = new FileInfo(file).Length;
				Thread.Sleep(1000);
			} while (new FileInfo(file).Length != size);
			try {
				return this.send(file);
			} catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.Unauthorized) {
				this.token = this.refreshToken.refresh(this.token);
				return this.send(file);
			}
		}

		private string send(string file) {
			log.Info("Uploading " + file);
			string url = this.baseUrl + "/api/uploads?filename=" + Uri.EscapeDataString(Path.GetFileName(file));
			string response = WebServiceQuery.makeRequest(HttpMethod.Post, url, new ByteArrayContent(File.ReadAllBytes(file)), this.token.accessToken);
			return JsonConvert.DeserializeObject<Dictionary<string, string>>(response)["id"];
		}
	}
}
