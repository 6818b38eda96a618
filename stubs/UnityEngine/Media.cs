// Stand-in for the Unity engine: assets (text, textures, audio) and the web requests of WWW.
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's text assets, textures, audio clips and sources, and web requests, with WWW
    /// sending each request through one shared HttpClient.
    /// </summary>
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Texture2D : Object
    {
        /// <summary>
        /// Width and height are ignored here, while Unity allocates a texture of that size.
        /// </summary>
        public Texture2D(int width, int height)
        {
        }
    }

    public class AudioClip : Object
    {
        float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] values, int offsetSamples)
        {
            System.Array.Copy(values, 0, data, offsetSamples * channels, System.Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    /// <summary>
    /// Plays nothing aloud: a source is playing from Play until its clip's length has passed or Stop.
    /// </summary>
    public class AudioSource : Behaviour
    {
        float endTime;

        public AudioClip clip;

        public bool isPlaying { get { return clip != null && Time.time < endTime; } }

        public void Play()
        {
            endTime = Time.time + clip.length;
        }

        public void Stop()
        {
            endTime = 0;
        }
    }

    public class WWWForm
    {
        internal readonly MultipartFormDataContent content = new MultipartFormDataContent();

        public void AddField(string fieldName, string value)
        {
            content.Add(new StringContent(value), fieldName);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            // mimeType is ignored here, while Unity sends it as the Content-Type of that part.
            content.Add(new ByteArrayContent(contents), fieldName, fileName);
        }
    }

    /// <summary>
    /// A GET, or a POST of a form, through HttpClient; yielding it waits until it is done.
    /// </summary>
    public class WWW : IEnumerator
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task<HttpResponseMessage> request;
        byte[] mBytes;

        public WWW(string url)
        {
            request = client.GetAsync(url);
        }

        public WWW(string url, WWWForm form)
        {
            request = client.PostAsync(url, form.content);
        }

        public bool isDone { get { return request.IsCompleted; } }

        public string error
        {
            get
            {
                if (request.IsFaulted)
                {
                    return request.Exception.InnerException.Message;
                }
                HttpResponseMessage response = request.Result;
                return response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
            }
        }

        public byte[] bytes
        {
            get
            {
                if (mBytes == null)
                {
                    mBytes = request.Result.Content.ReadAsByteArrayAsync().Result;
                }
                return mBytes;
            }
        }

        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return !isDone;
        }

        public void Reset()
        {
        }
    }
}
