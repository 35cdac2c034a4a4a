// Stand-in for Unity audio and WWW: an AudioSource plays a clip by advancing its time with frame time x pitch (no sound is made); a WWW reads file://, jar:file:// (the streaming assets) and http(s):// URLs (downloaded in the background); a clip's length is read from the MP3 with NLayer.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public AudioDataLoadState loadState { get; private set; }

        internal AudioClip(string name, byte[] data)
        {
            this.name = name;
            try
            {
                length = Length(new MemoryStream(data));
                loadState = length > 0 ? AudioDataLoadState.Loaded : AudioDataLoadState.Failed;
            }
            catch (Exception)
            {
                loadState = AudioDataLoadState.Failed;
            }
        }

        // Length in seconds of an MP3 file (0 when it can't be read); the device stand-ins use it too.
        public static float FileLength(string path)
        {
            try
            {
                using (FileStream stream = File.OpenRead(path)) return Length(stream);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        static float Length(Stream stream)
        {
            using (var mp3 = new NLayer.MpegFile(stream)) return (float)mp3.Duration.TotalSeconds;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake = true;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        public float time;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (clip == null) return;
            if (time >= clip.length) time = 0;
            isPlaying = true;
        }

        public void Pause() { isPlaying = false; }

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        internal override void EngineUpdate(float unscaledDeltaTime)
        {
            if (!isPlaying || clip == null || !isActiveAndEnabled) return;
            time += unscaledDeltaTime * pitch;
            if (time < clip.length) return;
            if (loop) time %= clip.length;
            else Stop();
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient();
        // Downloads in progress: while there is one, the frame loop runs in real time.
        internal static int downloads;
        byte[] data;
        long received, total;
        volatile bool done;

        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return done; } }
        public override bool keepWaiting { get { return !done; } }
        public float progress { get { return done ? 1f : total > 0 ? (float)received / total : 0f; } }
        public byte[] bytes { get { return data ?? new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        /// <summary>
        /// Gives a new 8×8 texture whatever the bytes are, while Unity decodes the downloaded image
        /// data.
        /// </summary>
        public Texture2D texture { get { return new Texture2D(8, 8); } }

        public WWW(string url)
        {
            this.url = url;
            // A local URL is read at once, so isDone is already true when the constructor returns,
            // while Unity's WWW loads local files asynchronously too.
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                Interlocked.Increment(ref downloads);
                Task.Run(Download);
            }
            else ReadFile(LocalFile(url));
        }

        static string LocalFile(string url)
        {
            int assets = url.IndexOf("!/assets/");
            // Nine is the length of "!/assets/", so a URL ending in "!/assets/music/a.mp3" maps to
            // music/a.mp3 under streamingAssetsPath, a plain folder, while Unity reads the file
            // from inside the APK.
            if (url.StartsWith("jar:") && assets >= 0) return Path.Combine(Application.streamingAssetsPath, url.Substring(assets + 9));
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            return Path.IsPathRooted(path) ? path : Path.Combine(Application.dataPath, path);
        }

        void ReadFile(string path)
        {
            try { data = File.ReadAllBytes(path); }
            catch (Exception e) { error = e.Message; }
            done = true;
        }

        async Task Download()
        {
            try
            {
                using (HttpResponseMessage response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    if (!response.IsSuccessStatusCode) throw new Exception((int)response.StatusCode + " " + response.ReasonPhrase);
                    total = response.Content.Headers.ContentLength ?? 0;
                    var buffer = new MemoryStream();
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                        var chunk = new byte[16384];
                        int n;
                        while ((n = await stream.ReadAsync(chunk, 0, chunk.Length)) > 0)
                        {
                            buffer.Write(chunk, 0, n);
                            received += n;
                        }
                    }
                    data = buffer.ToArray();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            done = true;
            Interlocked.Decrement(ref downloads);
        }

        public AudioClip GetAudioClip() { return new AudioClip(Path.GetFileName(url), bytes); }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
        /// <summary>
        /// Does nothing, so a download in progress carries on in the background, while Unity's
        /// Dispose aborts it.
        /// </summary>
        public void Dispose() { }
    }
}
