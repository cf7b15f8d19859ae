using System;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using GameInput = Il2CppScheduleOne.GameInput;
using Il2CppScheduleOne.PlayerScripts;
using S2_LJ.WoodKit;
using S2_LJ.FybCommon;
using UnityEngine;

namespace LumberjackMod
{
    /// <summary>
    /// Hold one of the axes and you can cut trees down. Left click swings or revs; it hits around the middle of the
    /// swing, and where the blade meets a trunk, that tree goes. What you get is logs you carry about.
    /// </summary>
    internal static class Chop
    {
        const float Reach = 3.2f;       // just about arm's length plus a plank
        const float SwingTime = 0.5f;   // and then you can swing again

        // The model is its own copy, not the shop's, so it can be stuck on the camera and moved about without
        // spoiling the thing set out to buy.
        static readonly Vector3 HoldPos = new Vector3(0.40f, -0.52f, 0.52f);

        static int _heldFrame = -10;
        static bool _saw, _viewSaw;
        static Camera _cam;
        static GameObject _view;

        static float _nextSwing, _swingAt = -10f;    // real time
        static bool _swingHit;

        static Transform _target;   // the tree being worked on
        static Forest.Cut _stump;   // ... or its stump
        static float _progress;     // chops in, or 0..1 of a tree when cutting

        static int Hits => Mathf.Clamp(LumberCore.AxeHits?.Value ?? 6, 1, 40);
        static float SawSeconds => Mathf.Clamp(LumberCore.SawSeconds?.Value ?? 3f, 0.3f, 30f);

        static string _say;
        static float _sayUntil;
        public static void Say(string s, float secs = 2.5f) { _say = s; _sayUntil = Time.unscaledTime + secs; }

        // What's in the crosshair, worked out now and again rather than every frame.
        static float _aimAt;
        static Transform _aimTrunk;
        static Forest.Cut _aimStump;
        static RaycastHit _aimHit;
        static bool _aimOk;

        public static bool Held(ItemSpec s, Camera cam, Player pl, out string hint)
        {
            _heldFrame = Time.frameCount;
            bool saw = s.Id == LumberCore.SawId;
            if (saw != _saw)
            {
                _progress = 0f;
                _target = null;
                _stump = null;
            }

            _saw = saw;
            _cam = cam;
            Look(pl);
            if (_aimTrunk != null)
            {
                if (_saw)
                    hint = _target == _aimTrunk && _progress > 0f
                        ? "Cutting... " + (int)(_progress * 100) + "%    (hold the mouse button)"
                        : "[Hold click] Cut this tree down";
                else
                {
                    int left = _target == _aimTrunk ? Hits - Mathf.RoundToInt(_progress) : Hits;
                    hint = _target == _aimTrunk && _progress > 0f
                        ? "[Click] Chop (" + left + " more)"
                        : "[Click] Chop this tree down";
                }
            }
            else if (_aimStump != null)
                hint = _saw ? "[Hold click] Cut out the stump" : "[Click] Dig up the stump";
            else
                hint = _saw ? "Aim at a tree trunk to cut it down" : "Aim at a tree trunk to chop it down";
            return true;
        }

        // The thing you're actually facing.
        static void Look(Player pl)
        {
            if (Time.unscaledTime < _aimAt) return;
            _aimAt = Time.unscaledTime + 0.08f;
            _aimTrunk = null; _aimStump = null; _aimOk = false;
            if (_cam == null || pl == null) return;
            if (!Placement.Aim(_cam, Reach, pl, out RaycastHit h)) return;
            _aimHit = h;
            _aimOk = true;
            _aimTrunk = Forest.TrunkOf(h.collider);
            if (_aimTrunk == null) _aimStump = Forest.StumpOf(h.collider);
        }

        public static void Update()
        {
            if (_heldFrame < Time.frameCount - 1 || _cam == null)
            {
                HideView();
                LumberSound.Saw(null, 0);
                _progress = 0f; _target = null; _stump = null;
                return;
            }

            Player me = Player.Local;
            if (me == null) return;
            EnsureView();

            bool pressed = GameInput.GetButtonDown(GameInput.ButtonCode.PrimaryClick);
            bool held = GameInput.GetButton(GameInput.ButtonCode.PrimaryClick);
            float now = Time.unscaledTime;

            // Looking at a different tree or stump part way through a cut starts it again.
            if (_aimTrunk != null && _target != _aimTrunk) { _target = null; _stump = null; _progress = 0f; }
            if (_aimStump != null && _stump != _aimStump) { _stump = null; _target = null; _progress = 0f; }

            if (_saw)
            {
                bool cutting = held && (_aimTrunk != null || _aimStump != null);
                LumberSound.Saw(_cam.transform, cutting ? 2 : 1);
                if (cutting)
                {
                    if (_aimTrunk != null)
                    {
                        _target = _aimTrunk;
                        // A stump is gone quicker than a living tree, not in no time.
                        _progress += Time.deltaTime / (_aimStump != null ? SawSeconds * 0.5f : SawSeconds);
                    }
                    else
                    {
                        _stump = _aimStump;
                        _progress += Time.deltaTime / (SawSeconds * 0.5f);
                    }

                    if (UnityEngine.Random.value < Time.deltaTime * 14f && _aimOk)
                        LumberModels.Chips(_aimHit.point, Away(me), 2);
                    if (_progress >= 1f) Finish(me);
                }
            }
            else
            {
                if (pressed && now >= _nextSwing) { _swingAt = now; _nextSwing = now + SwingTime + 0.05f; _swingHit = false; }

                // The hit lands once, at the height of the swing.
                if (!_swingHit && now - _swingAt >= SwingTime * 0.45f && now - _swingAt < SwingTime)
                {
                    _swingHit = true;
                    if (_aimTrunk != null || _aimStump != null)
                    {
                        if (_aimTrunk != null)
                        {
                            _target = _aimTrunk;
                            if (_aimOk) { LumberSound.Chop(_aimHit.point); LumberModels.Chips(_aimHit.point, Away(me), 5); }
                        }
                        else
                        {
                            _stump = _aimStump;
                            if (_aimOk) { LumberSound.Dig(_aimHit.point); LumberModels.Chips(_aimHit.point, Away(me), 3); }
                        }
                        _progress++;
                        int need = _aimStump != null ? Math.Max(1, Hits / 2) : Hits;
                        if (_progress >= need) Finish(me);
                    }
                }
            }

            Animate(now);
        }

        static Vector3 Away(Player me)
        {
            Vector3 a = _cam != null ? -_cam.transform.forward : -me.transform.forward;
            a.y = 0;
            return a.sqrMagnitude > 0.001f ? a.normalized : Vector3.back;
        }

        static void Finish(Player me)
        {
            _progress = 0f;
            if (_target != null)
            {
                Forest.Cut c = Forest.Fell(_target);
                _target = null;
                _aimAt = 0f;   // that look is stale now
                if (c == null) { Say("That one won't come down."); return; }
                Fall.Begin(c, me.transform.position);
                LumberCore.Felled++;
                Say("Timber!", 2f);
            }
            else if (_stump != null)
            {
                Forest.DigUp(_stump);
                _stump = null;
                _aimAt = 0f;
                Say("Stump's out.", 2f);
            }
        }

        // The model in your hand. Built on first use and only then, so a world without the axes never pays for it;
        // rebuilt, not toggled, when you go from the axe to the saw.
        static void EnsureView()
        {
            if (_view != null && _viewSaw == _saw && _view.transform.parent == _cam.transform)
            {
                if (!_view.activeSelf) _view.SetActive(true);
                return;
            }
            if (_view != null) UnityEngine.Object.Destroy(_view);

            var src = Catalog.Get(_saw ? LumberCore.SawId : LumberCore.AxeId)?.Template;
            if (src == null) return;
            _view = UnityEngine.Object.Instantiate(src);
            _view.SetActive(true);
            foreach (var col in _view.GetComponentsInChildren<Collider>(true)) UnityEngine.Object.Destroy(col);
            _viewSaw = _saw;
            _view.name = "LJ_ToolView";
            _view.transform.SetParent(_cam.transform, false);
            _view.transform.localPosition = HoldPos;
            _view.transform.localScale = Vector3.one * (_saw ? 0.9f : 0.75f);
            foreach (var r in _view.GetComponentsInChildren<Renderer>(true))
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        static void HideView()
        {
            if (_view != null && _view.activeSelf) _view.SetActive(false);
        }

        // The show: a hang, a swing set well ahead and brought down hard, a thrashing shake while the saw is on.
        static void Animate(float now)
        {
            if (_view == null) return;
            Vector3 pos = HoldPos;
            bool cutting = _saw && GameInput.GetButton(GameInput.ButtonCode.PrimaryClick) && (_aimTrunk != null || _aimStump != null);
            if (_saw)
            {
                float shake = cutting ? 0.006f : 0.002f;
                pos = new Vector3(0.22f, -0.38f, 0.42f) + new Vector3(Mathf.Sin(now * 91f), Mathf.Sin(now * 77f), 0) * shake;
                _view.transform.localPosition = pos;
                _view.transform.localRotation = Quaternion.Euler(cutting ? 12f : 4f, -6f, 0);
                return;
            }

            float t = now - _swingAt;
            float lean = -8f;       // head toward the ground rather than up
            if (t >= 0f && t < SwingTime)
            {
                float u = t / SwingTime;
                lean = u < 0.35f ? Mathf.Lerp(-8f, -55f, u / 0.35f) :       // pulled back over the shoulder
                       u < 0.5f ? Mathf.Lerp(-55f, 70f, (u - 0.35f) / 0.15f) :  // and brought down hard
                       Mathf.Lerp(70f, -8f, (u - 0.5f) / 0.5f);             // then back to the hang
                Vector3 swing = new Vector3(-0.06f, 0.05f, 0.08f) * Mathf.Sin(u * Mathf.PI);
                pos = pos + swing;
            }
            else
                lean += Mathf.Sin(now * 1.4f) * 0.8f;

            _view.transform.localPosition = pos;
            _view.transform.localRotation = Quaternion.Euler(lean, 0, -12f) * Quaternion.Euler(0, -90f, 0)
                                            * Quaternion.Euler(-78f, 0, 0);
        }

        public static void Draw()
        {
            if (_say == null || Time.unscaledTime > _sayUntil) return;
            var r = new Rect(Screen.width / 2f - 380, Screen.height * 0.62f, 760f, 40f);
            FortifyApi.UiText(new Rect(r.x + 2, r.y + 2, r.width, r.height), _say, 26,
                new Color(0, 0, 0, 0.7f), TextAnchor.MiddleCenter, true);
            FortifyApi.UiText(r, _say, 26, new Color(1f, 0.92f, 0.7f), TextAnchor.MiddleCenter, true);
        }

        public static void Unload()
        {
            if (_view != null) UnityEngine.Object.Destroy(_view);
            _view = null;
            LumberSound.Saw(null, 0);
            _target = null; _stump = null; _progress = 0;
        }
    }
}
