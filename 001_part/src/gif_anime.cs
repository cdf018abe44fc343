/*
 * Animates the renderer's main texture by stepping through the frames array at a fixed rate based
 * on elapsed time.
 */
using System;
using UnityEngine;

[Serializable]
public class gif_anime : MonoBehaviour
{
    public Texture2D[] frames;
    public float framesPerSecond = 10f;

    public void Update()
    {
        if (this.frames == null || this.frames.Length == 0)
            return;
        int index = (int)(Time.time * this.framesPerSecond);
        // Wrapping makes playback loop: 23 ticks over 8 frames shows frame 7.
        index %= this.frames.Length;
        this.GetComponent<Renderer>().material.mainTexture = this.frames[index];
    }
}
