// Replacement of the TinyPNG plugin's TinyPngThread (the TinyPNG web service can't be had here): it compresses
// the PNG on a worker thread with SkiaSharp, decoding it and encoding it again as PNG at the strongest
// compression, then raises ProcessData and Finish on the main thread from its Update.
using System;
using System.IO;
using System.Threading;
using SkiaSharp;
using UnityEngine;

namespace BrainBit.TinyPNG
{
    public class TinyPngThread : MonoBehaviour
    {
        public event Action<TinyPngThread> ProcessData;
        public event Action<TinyPngThread> Finish;
        public string Name;
        public bool Logging;
        public byte[] ResultBytes { get; private set; }
        volatile bool done;

        public void Compress(string apiKey, string path)
        {
            new Thread(() =>
            {
                try
                {
                    var source = File.ReadAllBytes(path);
                    using var bitmap = SKBitmap.Decode(source);
                    using var png = bitmap.PeekPixels().Encode(new SKPngEncoderOptions(SKPngEncoderFilterFlags.AllFilters, 9));
                    ResultBytes = png.ToArray();
                    if (Logging) Debug.Log(Name + ": " + source.Length + " bytes compressed to " + ResultBytes.Length + " bytes");
                }
                catch (Exception e)
                {
                    ResultBytes = new byte[0];
                    if (Logging) Debug.Log(Name + ": " + e.Message);
                }
                done = true;
            }) { IsBackground = true }.Start();
        }

        void Update()
        {
            if (!done) return;
            done = false;
            ProcessData?.Invoke(this);
            Finish?.Invoke(this);
        }
    }
}
