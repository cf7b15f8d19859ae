/*
 * Synthesizes every sound from formulas as mono 22050 Hz clips instead of loading files, and
 * builds them all once in Ensure. Each one-shot sound gets a throwaway positioned AudioSource that
 * is destroyed after the clip ends. The chainsaw instead uses one persistent looping source, whose
 * clip and volume follow the requested mode. Noise is a fixed-seed xorshift generator, so the
 * noise baked into the clips comes out the same on each run. Public methods catch and drop every
 * exception.
 */
using System;
using UnityEngine;

namespace LumberjackMod;


internal static class LumberSound
{
    private static uint _seed = 2463534242u;
    static float Noise()
    {
        // Xorshift step with shifts 13, 17 and 5; a nonzero state never reaches zero.
        _seed ^= _seed << 13; _seed ^= _seed >> 17; _seed ^= _seed << 5;
        // The low 16 bits, 0 to 65535, map to the range from -1 up to just under 1: 0 gives -1 and
        // 32768 gives 0.
        return (_seed & 0xFFFF) / 32768f - 1f;
    }

    static AudioClip _chop, _crack, _crash, _sawIdle, _sawCut, _dig;
    static AudioSource _saw;   // one shared chainsaw loop

    // ---- builds a mono clip from a waveform, smoothed by a simple low-pass ----
    static AudioClip Make(string name, float seconds, Func<float, float> w, float smooth = 1f)
    {
        // The sample count is truncated, so 0.35 seconds gives 7717 samples.
        var n = (int)(seconds * 22050); var d = new float[n]; var lp = 0f;
        for (var i = 0; i < n; i++)
        {
            var v = w(i / 22050f);
            // One-pole low-pass: smooth 1 passes the waveform through unchanged, and smaller
            // values follow it more slowly, which softens the sound.
            lp += (v - lp) * smooth;
            d[i] = Mathf.Clamp(lp, -1f, 1f);
        }
        var clip = Schedule2.Game.Sfx.Create(name, n, 1, 22050, false);
        Schedule2.Game.Sfx.SetData(clip, new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<float>(d), 0);
        // HideAndDontSave keeps the clip out of scene unloading, so it outlives scene changes.
        clip.hideFlags = HideFlags.HideAndDontSave;
        return clip;
    }

    // Bake the clips up front (when a save loads) so the action isn't the first use.
    public static void Prewarm() { try { Ensure(); } catch { } }

    static void Ensure()
    {
        // _chop serves as the built-once flag for every clip.
        if (_chop != null) return;
        _chop = Make("LJ_Chop", 0.35f, t =>
            Mathf.Exp(-t * 26f) * (Mathf.Sin(2f * Mathf.PI * (150 - 140 * t) * t) * 0.8f + Noise() * 0.55f), 0.35f);
        _dig = Make("LJ_Dig", 0.30f, t => Mathf.Exp(-t * 18f) * Noise() * 0.6f, 0.2f);
        _crack = Make("LJ_Crack", 1.6f, t =>
        {
            var f = 180f + 90f * t + 25f * Mathf.Sin(t * 31f);
            var tone = Mathf.Sin(2f * Mathf.PI * f * t) * (0.5f + 0.5f * Mathf.Sin(t * 55f)) * 0.35f * Mathf.Clamp01(t * 4f);
            // The snap stays silent until 1.1 seconds, then adds a decaying noise burst.
            var snap = t > 1.1f ? Noise() * Mathf.Exp(-(t - 1.1f) * 7f) * 0.7f : 0f;
            return tone + snap;
        }, 0.5f);
        _crash = Make("LJ_Crash", 2.2f, t =>
            Mathf.Exp(-t * 6f) * Mathf.Sin(2f * Mathf.PI * (55 - 20 * t) * t) * 0.9f +
            Noise() * Mathf.Exp(-t * 2.4f) * 0.55f * Mathf.Clamp01(t * 30f), 0.6f);

        // Chainsaw loops: a sawtooth buzz plus a tone and noise, higher and rougher on a cut.
        _sawIdle = Make("LJ_SawIdle", 1.0f, t => (t * 48f % 1f * 2f - 1f) * 0.25f + Mathf.Sin(2f * Mathf.PI * 96f * t) * 0.15f + Noise() * 0.05f, 0.6f);
        // t * 120 % 1 * 2 - 1 is a sawtooth that ramps from -1 to 1 120 times a second; the idle
        // loop uses 48.
        _sawCut = Make("LJ_SawCut", 1.0f, t => (t * 120f % 1f * 2f - 1f) * 0.30f + Mathf.Sin(2f * Mathf.PI * 240f * t) * 0.15f + Noise() * 0.20f, 0.7f);
    }

    static void At(Vector3 p, AudioClip c, float v, float spatial = 0.7f, float pitch = 1f)
    {
        try
        {
            var go = new GameObject("LJ_Sound") { transform = { position = p } };
            var src = go.AddComponent<AudioSource>();
            src.spatialBlend = spatial; src.minDistance = 4f; src.maxDistance = 70f;
            // Every volume is halved here.
            src.volume = v * 0.5f;
            src.pitch = pitch;
            src.PlayOneShot(c);
            // The lifetime is the clip length divided by pitch, with pitch floored at 0.3, plus
            // 0.2: a 0.35-second chop at pitch 0.9 lasts about 0.59 seconds.
            UnityEngine.Object.Destroy(go, c.length / Mathf.Max(0.3f, pitch) + 0.2f);
        }
        catch { }
    }

    public static void Chop(Vector3 p)
    {
        try { Ensure(); At(p, _chop, 0.9f, 0.6f, UnityEngine.Random.Range(0.9f, 1.1f)); } catch { }
    }

    public static void Dig(Vector3 p)
    {
        try { Ensure(); At(p, _dig, 0.8f, 0.6f, UnityEngine.Random.Range(0.85f, 1.1f)); } catch { }
    }

    public static void Crack(Vector3 p)
    {
        try { Ensure(); At(p, _crack, 0.9f, 0.6f); } catch { }
    }

    public static void Crash(Vector3 p)
    {
        try { Ensure(); At(p, _crash, 1f, 0.75f); } catch { }
    }

    // Saw loop modes: 0 off, 1 idle, 2 cutting.
    public static void Saw(Transform at, int mode)
    {
        try
        {
            // Mode 0 only stops the loop; the source and its clip are kept for the next call.
            if (mode == 0) { if (_saw != null && _saw.isPlaying) _saw.Stop(); return; }
            Ensure();
            if (_saw == null)
            {
                var holder = new GameObject("LJ_SawSound");
                UnityEngine.Object.DontDestroyOnLoad(holder);
                _saw = holder.AddComponent<AudioSource>();
                _saw.loop = true; _saw.spatialBlend = 0f; _saw.volume = 0.35f * 0.5f;
            }
            var want = mode == 2 ? _sawCut : _sawIdle;
            // Play restarts only when the clip changes, so repeated calls in the same mode don't
            // restart the loop.
            if (_saw.clip != want) { _saw.clip = want; _saw.Play(); }
            if (at != null) _saw.transform.position = at.position;
            // The volume is set on each call: 0.225 while cutting and 0.15 when idle.
            _saw.volume = (mode == 2 ? 0.45f : 0.3f) * 0.5f;
            if (!_saw.isPlaying) _saw.Play();
        }
        catch { }
    }
}
