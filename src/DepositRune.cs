/*
 * The rune is a placed object that the local player uses to deposit into nearby chests, or to open
 * its category menu with the alt key. It also plays the deposit's visual effects. Interact lets a
 * use through only if it is not a hold, not inside a one-second busy window, made by the local
 * player, and allowed by the ward. Glow runs one restartable burst of light and motes; its
 * coroutine handle and mote list are shared with GlowRoutine. Beams starts one delayed arc
 * coroutine per receiving chest.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarsaVik.EffortlessStorage
{
    public class DepositRune : MonoBehaviour, Hoverable, Interactable
    {
        private ZNetView _nview;
        /// <summary>
        /// Game time before which Interact refuses a use; only a deposit sets it, so the alt menu
        /// can be opened at any time.
        /// </summary>
        private float _busyUntil;

        private void Awake()
        {
            _nview = GetComponent<ZNetView>();
            Plugin.Log("Effortless Storage: rune ready (layer " +
                LayerMask.LayerToName(gameObject.layer) +
                ", colliders " + GetComponentsInChildren<Collider>().Length + ")");
        }

        public string GetHoverName() { return Localization.instance.Localize("$evdavio_depositrune"); }
        /// <summary>
        /// Static, so a hover text that keeps failing every frame is logged once per session across
        /// all runes, not flooded.
        /// </summary>
        private static bool _hoverErrLogged;
        public string GetHoverText()
        {
            try { return HoverText(); }
            catch (System.Exception e)
            {
                if (!_hoverErrLogged) { _hoverErrLogged = true; Plugin.Warn("Effortless Storage: hover text failed: " + e); }
                // The fallback leaves out the ward check and the radius hint.
                return Localization.instance.Localize("$evdavio_depositrune\n[<color=yellow><b>$KEY_Use</b></color>] $evdavio_deposit_use");
            }
        }
        private string HoverText()
        {
            string name = Localization.instance.Localize("$evdavio_depositrune");
            // Passes flash false so that merely hovering never flashes the ward; Interact passes
            // true.
            if (!PrivateArea.CheckAccess(transform.position, 0f, false, false))
                return name + "\n" + Localization.instance.Localize("$evdavio_deposit_noaccess");
            // The radius is rounded for display, so 19.6 shows as 20.
            string hint = string.Format(Localization.instance.Localize("$evdavio_deposit_hint"),
                Mathf.RoundToInt(Plugin.Radius.Value));
            // The hint is appended after localizing, so it is not run through Localize a second
            // time.
            return Localization.instance.Localize(name + "\n[<color=yellow><b>$KEY_Use</b></color>] $evdavio_deposit_use" +
                "\n[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] $evdavio_deposit_menu") +
                "\n<size=80%><color=#bba98a>" + hint + "</color></size>";
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            Plugin.Log("Effortless Storage: rune used");
            // A hold, or a press within the busy window, returns false and does nothing.
            if (hold || Time.time < _busyUntil) return false;
            var player = user as Player;
            if (player == null || player != Player.m_localPlayer) return false;

            // Returns true when access is denied, so the use counts as handled but nothing
            // happens.
            if (!PrivateArea.CheckAccess(transform.position, 0f, true, false)) return true;

            // The alt-use opens this rune's category menu instead of depositing.
            if (alt) { RuneMenu.Instance.Open(_nview); return true; }

            _busyUntil = Time.time + 1f;
            Depositor.Run(player, this);
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }
        public virtual float GetHoverOffset() { return 0f; }

        // -- effects: the rune brightens, a beam runs to each receiving chest -----

        internal void Glow()
        {
            // Restarting instead of stacking keeps two glow routines from fighting over the same
            // light and material; the motes of the stopped one are removed.
            if (_glow != null) StopCoroutine(_glow);
            foreach (var s in _sparks) if (s) Object.Destroy(s.gameObject);
            _sparks.Clear();
            _glow = StartCoroutine(GlowRoutine());
        }

        internal void Beams(List<KeyValuePair<Container, Dictionary<string, int>>> targets)
        {
            // Each beam waits 0.12 s more than the one before it, so the third chest's beam starts
            // at 0.24 s.
            for (int i = 0; i < targets.Count; i++)
                StartCoroutine(BeamRoutine(targets[i].Key, targets[i].Value, i * 0.12f));
        }

        private struct Arc { public Vector3 a, ctrl, b; }

        /// <summary>
        /// A quadratic Bézier curve: u=0 gives a, u=1 gives b, and u=0.5 gives 0.25a + 0.5ctrl +
        /// 0.25b.
        /// </summary>
        private static Vector3 At(float u, ref Arc a)
        {
            return (1f - u) * (1f - u) * a.a + 2f * (1f - u) * u * a.ctrl + u * u * a.b;
        }

        // The beam is an arc, pink at the source growing into blue at the chest, with a
        // spark running along it. Everything is created in code.
        private UnityEngine.Coroutine _glow;
        private readonly List<Transform> _sparks = new List<Transform>();

        private System.Collections.IEnumerator BeamRoutine(Container chest,
            Dictionary<string, int> got, float delay)
        {
            if (delay > 0f) yield return new WaitForSeconds(delay);
            // If the chest was destroyed during the delay, the routine ends before it creates any
            // object.
            if (chest == null) yield break;

            Shader shader = RuneBuilder.FxShader();
            Color pink = new Color(1f, 0.37f, 0.64f);
            Color blue = new Color(0.3f, 0.85f, 1f);

            Arc arc;
            arc.a = transform.TransformPoint(new Vector3(0f, 1.12f, 0.2f));
            arc.b = chest.transform.position + Vector3.up * 0.6f;
            float dist = Vector3.Distance(arc.a, arc.b);
            // The lift grows with distance. At 10 m the control point sits 2.6 above the midpoint,
            // so the arc's peak is 1.3 above it.
            arc.ctrl = (arc.a + arc.b) / 2f + Vector3.up * (0.8f + dist * 0.18f);

            var go = new GameObject("EVDAVIO_DepositBeam");
            var line = go.AddComponent<LineRenderer>();
            line.material = new Material(shader);
            line.useWorldSpace = true;
            line.numCapVertices = 4;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // The width grows from 0.025 at the rune to 0.07 at the chest.
            line.widthCurve = new AnimationCurve(new Keyframe(0f, 0.025f), new Keyframe(1f, 0.07f));
            var grad = new Gradient();
            // Alpha is zero at the rune end, so the comet's tail fades out.
            grad.SetKeys(
                new[] { new GradientColorKey(pink, 0f), new GradientColorKey(blue, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.85f, 0.7f),
                        new GradientAlphaKey(1f, 1f) });
            line.colorGradient = grad;

            // The spark: a little glowing ball running from the rune to the chest.
            var orb = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            var oc = orb.GetComponent<Collider>();
            // The collider is removed so the orb does not take part in physics.
            if (oc) Object.Destroy(oc);
            orb.name = "EVDAVIO_DepositOrb";
            orb.transform.localScale = Vector3.one * 0.11f;
            orb.GetComponent<MeshRenderer>().material = new Material(shader)
            { color = Color.Lerp(blue, Color.white, 0.35f) };
            var light = orb.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = blue;
            light.range = 2.2f;
            light.intensity = 1.4f;
            light.shadows = LightShadows.None;

            // The flight lasts longer for far chests: at 10 m it takes 0.45 + 0.35 = 0.8 s.
            float flight = 0.45f + dist * 0.035f;
            float f = 0f;
            while (f < flight)
            {
                f += Time.deltaTime;
                float u = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(f / flight));
                // A comet: a head that runs and a tail that follows, so the line is
                // gone by the time the sparkle at the chest is all there is.
                float tail = Mathf.Max(0f, u - 0.45f);
                line.positionCount = 24;
                // The 24 points are spaced evenly from tail to head; dividing by 23 puts the last
                // point exactly on the head.
                for (int i = 0; i < 24; i++) line.SetPosition(i, At(Mathf.Lerp(tail, u, i / 23f), ref arc));
                if (orb) orb.transform.position = At(u, ref arc);
                yield return null;
            }

            // A chest destroyed during the flight gets no sound, highlight or label, but the fade
            // below still runs.
            if (chest)
            {
                try
                {
                    // A failure here is only logged with its message, so the highlight and label
                    // still happen.
                    Compat.Call(chest.m_openEffects, "Create",
                        chest.transform.position, chest.transform.rotation, null, 1f, -1);
                }
                catch (System.Exception e)
                {
                    Plugin.Warn("Effortless Storage: chest sound failed (" + e.Message + ")");
                }
                Depositor.Highlight(chest);
                if (Plugin.Labels.Value) Depositor.Label(chest, got);
            }

            float fade = 0f;
            while (fade < 0.35f)
            {
                fade += Time.deltaTime;
                float u = Mathf.Clamp01(fade / 0.35f);
                for (int i = 0; i < 24; i++)
                    line.SetPosition(i, At(Mathf.Lerp(0.55f + 0.45f * u, 1f, i / 23f), ref arc));
                line.widthMultiplier = 1f - u;
                if (orb)
                {
                    orb.transform.localScale = Vector3.one * 0.11f * (1f + u * 1.5f);
                    light.intensity = 1.4f * (1f - u);
                }
                yield return null;
            }
            Object.Destroy(go);
            if (orb) Object.Destroy(orb);
        }

        private System.Collections.IEnumerator GlowRoutine()
        {
            // The light may be absent; every use below checks it first.
            Light light = GetComponentInChildren<Light>();
            var rune = transform.Find("Rune")?.GetComponent<MeshRenderer>();
            // Unity's renderer.material returns this renderer's own instance, so tinting it
            // changes only this rune.
            Material mat = rune != null ? rune.material : null;

            // The rune's own energy steps out: a burst of light motes lifting off the
            // stone and fading.
            for (int i = 0; i < 18; i++)
            {
                var s = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                var c = s.GetComponent<Collider>();
                if (c) Object.Destroy(c);
                s.transform.SetParent(transform, false);
                // Steps of 0.9 rad wrap the 18 motes about 2.6 times around a 0.55 circle. Heights
                // cycle every 6 motes, from 0.35 to 0.75.
                float a = i * 0.9f;
                s.transform.localPosition = new Vector3(Mathf.Cos(a) * 0.55f,
                    0.35f + (i % 6) * 0.08f, Mathf.Sin(a) * 0.55f);
                s.transform.localScale = Vector3.one * 0.035f;
                var mr = s.GetComponent<MeshRenderer>();
                // Without the rune's material, the motes keep the primitive's default material.
                if (mat != null)
                {
                    mr.material = new Material(mat)
                    {
                        mainTexture = Texture2D.whiteTexture,
                        color = (i % 2 == 0 ? new Color(1f, 0.5f, 0.75f) : new Color(0.5f, 0.9f, 1f))
                    };
                }
                // Listing the motes lets Glow destroy them if it restarts this routine.
                _sparks.Add(s.transform);
            }

            float t = 0f;
            float dur = 2.4f;
            while (t < dur)
            {
                t += Time.deltaTime;
                // k is a sine bump from 0, to 1 at 1.2 s, and back to 0. It takes the light from
                // 0.6 up to a peak of 2.4.
                float k = Mathf.Sin(Mathf.Clamp01(t / dur) * Mathf.PI);
                if (light) light.intensity = 0.6f + 1.8f * k;
                if (mat) mat.color = Color.white * (0.85f + 0.6f * k);
                for (int i = 0; i < _sparks.Count; i++)
                {
                    var s = _sparks[i];
                    if (!s) continue;
                    // Rise speed varies with the index mod 5, from 0.6 to 1.08 units per second.
                    s.localPosition += new Vector3(0f, Time.deltaTime * (0.6f + (i % 5) * 0.12f), 0f);
                    s.localScale = Vector3.one * 0.035f * (1f - Mathf.Clamp01(t / dur));
                }
                yield return null;
            }
            // The list is not cleared here; its destroyed entries read as null and are skipped
            // until Glow clears the list.
            foreach (var s in _sparks) if (s) Object.Destroy(s.gameObject);
            // These rest values equal the values at the start and end of the bump, so the glow
            // ends without a jump.
            if (light) light.intensity = 0.6f;
            if (mat) mat.color = Color.white * 0.85f;
        }
    }
}
