/*
 * Runs the in-game settings and status window, plus an optional corner diagnostics overlay, using
 * Unity's immediate-mode GUI. Tick reads the toggle key, drives the shared pause and saves pending
 * edits; Draw must run inside OnGUI, where it scales everything by the UI scale and draws the
 * overlay and then the window. The window has a page rail, a content page (status, one settings
 * section, search results or about) and a footer. Every setting edit goes through MarkDirty, so
 * Tick saves 1.5 s after the last change, and through AfterChange, which refreshes the live
 * systems that cache those values. Draw failures are caught per part and shown as a banner instead
 * of blanking the window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using UnityEngine;

namespace UngodlyReignfallAI
{
    public static class Gui
    {
        /// <summary>
        /// Id passed to GUI.Window. Unity tells windows apart by id, so it must not clash with any
        /// other window drawn in the same OnGUI pass.
        /// </summary>
        public const int WindowId = 1431454025;
        private const int OverlayId = 1431454026;

        /// <summary>
        /// Window rectangle in scaled GUI units. Init sets its position; Draw copies the configured
        /// size into it every frame and clamps its position.
        /// </summary>
        private static Rect win;
        /// <summary>
        /// Rail index of the current page: 0 is Status, 1 to Sections.Count is one settings
        /// section, and Sections.Count + 1 is About.
        /// </summary>
        private static int tab;
        private static Vector2 scroll;
        private static Vector2 railScroll;
        /// <summary>
        /// Key setting waiting for its next key press. While it is set, Tick ignores the toggle
        /// key, so the toggle key itself can be chosen as the new binding.
        /// </summary>
        private static SettingMeta rebinding;
        /// <summary>
        /// First click of the two-step reset-all. Changing page or closing the window clears it.
        /// </summary>
        private static bool confirmResetAll;
        /// <summary>
        /// Set when a setting changes and cleared by a save. dirtyAt holds the time of the latest
        /// change, which the save delay in Tick counts from.
        /// </summary>
        private static bool dirty;
        private static float dirtyAt;
        /// <summary>
        /// Set once EnsureStyles has built the styles. EnsureStyles also checks tBack, because
        /// Unity can destroy the textures, and a destroyed texture compares equal to null.
        /// </summary>
        private static bool styled;

        private static Texture2D tBack;
        private static Texture2D tPanel;
        private static Texture2D tPanelAlt;
        private static Texture2D tAccent;
        private static Texture2D tAccentDim;
        private static Texture2D tLine;

        private static GUIStyle sWin;
        private static GUIStyle sTitle;
        private static GUIStyle sHeader;
        private static GUIStyle sLabel;
        private static GUIStyle sValue;
        private static GUIStyle sExplain;
        private static GUIStyle sRange;
        private static GUIStyle sRail;
        private static GUIStyle sRailSel;
        private static GUIStyle sBtn;
        private static GUIStyle sBtnOn;
        private static GUIStyle sField;
        private static GUIStyle sRow;
        private static GUIStyle sGood;
        private static GUIStyle sWarn;
        private static GUIStyle sOverlay;

        /// <summary>
        /// Whether the window is shown. Only Toggle changes it.
        /// </summary>
        public static bool Open { get; private set; }

        public static void Init()
        {
            // Only the starting position comes from here. Width and height are re-read from config
            // on every Draw, so size changes take effect live.
            win = new Rect(60, 60, C.WindowWidth.Value, C.WindowHeight.Value);
        }

        public static void Tick()
        {
            // Only a key-down edge counts, so holding the key toggles once. It is skipped while a
            // key is being rebound.
            if (rebinding == null && C.ToggleKey != null && Input.GetKeyDown(C.ToggleKey.Value)) Toggle();
            // Called every tick with the wanted pause state, so closing the window or switching
            // the setting off releases the pause.
            Link.UpdatePause(Open && C.PauseWhileOpen.Value);

            // Debounced save: each MarkDirty pushes the save back. Example: edits at 10.0 s and
            // 11.0 s give one save at the first Tick after 12.5 s.
            if (dirty && Time.realtimeSinceStartup - dirtyAt > 1.5f) { Cfg.Save(); dirty = false; }
        }

        public static void Toggle()
        {
            Open = !Open;
            // Closing ends any rebind and reset confirmation and saves pending edits at once
            // instead of waiting for the delay.
            if (!Open)
            {
                rebinding = null;
                confirmResetAll = false;
                if (dirty) { Cfg.Save(); dirty = false; }
            }
        }

        private static void MarkDirty()
        {
            dirty = true;
            dirtyAt = Time.realtimeSinceStartup;
        }

        // =====================================================================
        //  drawing
        // =====================================================================
        public static void Draw()
        {
            // Nothing is drawn, and no styles are built, unless the window is open or the overlay
            // is enabled.
            if (!Open && (C.DiagOverlay == null || !C.DiagOverlay.Value)) return;

            // Styles are built here and not in Init, because Unity only allows GUI.skin to be read
            // during OnGUI.
            EnsureStyles();

            // Scale factor for all GUI drawing, limited to 0.6 to 2.5. Because the matrix scales
            // every rect, screen sizes are divided by k to get sizes in GUI units.
            float k = Mathf.Clamp(C.UiScale.Value, 0.6f, 2.5f);
            Matrix4x4 old = GUI.matrix;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(k, k, 1f));

            if (C.DiagOverlay.Value)
            {
                // The overlay gets its own try, so a failure there still lets the window draw.
                try { DrawOverlay(k); }
                catch (Exception ex) { Note("overlay", ex); }
            }
            if (Open)
            {
                win.width = C.WindowWidth.Value;
                win.height = C.WindowHeight.Value;
                // Screen size in scaled units with a 40-unit margin. Example: a 1920-wide screen
                // at k = 1.5 gives maxX = 1240.
                float maxX = Screen.width / k - 40f, maxY = Screen.height / k - 40f;
                // Allowed x runs from 40 − width to maxX, so at least 40 units of the window stay
                // on screen at either side. Mathf.Max keeps the upper bound at 0 or more on tiny
                // screens.
                win.x = Mathf.Clamp(win.x, 40f - win.width, Mathf.Max(0f, maxX));
                win.y = Mathf.Clamp(win.y, 0f, Mathf.Max(0f, maxY));
                // GUI.Window returns the rect after any title-bar drag, so storing it keeps the
                // moved position for the next frame.
                win = GUI.Window(WindowId, win, DrawWindow, GUIContent.none, sWin);
            }
            // Restores the previous matrix so GUI drawn later in the frame is not scaled.
            GUI.matrix = old;
        }

        /// <summary>
        /// The last draw problem. It is shown at the top of the window while
        /// the rest of the window keeps working.
        /// </summary>
        private static string error;
        /// <summary>
        /// Time the last error was noted. DrawContent shows the banner for 30 s after it.
        /// </summary>
        private static float errorAt;

        /// <summary>
        /// Window callback. The catch keeps an exception from escaping into Unity's window code.
        /// </summary>
        private static void DrawWindow(int id)
        {
            try { DrawWindowBody(); }
            catch (Exception ex) { Note("window", ex); }
        }

        private static void DrawWindowBody()
        {
            // Runs before any widget, so the pressed key is used up here by e.Use() and no field
            // or button also reacts to it.
            HandleRebindEvent();

            // Title bar
            GUI.DrawTexture(new Rect(0, 0, win.width, 34f), tPanel);
            // Accent strip under the 34-unit title bar. The rail and content both start at y = 44,
            // below it.
            GUI.DrawTexture(new Rect(0, 34f, win.width, 2f), tAccent);
            GUI.Label(new Rect(14f, 6f, win.width - 200f, 24f),
                "Ungodly Reignfall AI  v1.0.4", sTitle);
            GUI.Label(new Rect(win.width - 330f, 9f, 260f, 20f),
                "by JalvaRix (MelvaTec)   [" + C.ToggleKey.Value + "]", sRange);
            if (GUI.Button(new Rect(win.width - 60f, 6f, 50f, 22f), "Close", sBtn)) Toggle();
            // The drag area stops 70 units short of the right edge so the Close button still gets
            // its clicks.
            GUI.DragWindow(new Rect(0, 0, win.width - 70f, 34f));

            // Each part has its own try, so a failure in one still lets the other two draw.
            try { DrawRail(); } catch (Exception ex) { Note("rail", ex); }
            try { DrawContent(); } catch (Exception ex) { Note("content", ex); }
            try { DrawFooter(); } catch (Exception ex) { Note("footer", ex); }
        }

        /// <summary>Remembers a draw problem and logs the full details once.
        /// It is shown at the top of the window instead of blanking it.</summary>
        private static void Note(string where, Exception ex)
        {
            // Keeps only the latest problem. The message is built without a stack trace so it fits
            // on one banner line.
            error = where + ": " + ex.GetType().Name + " - " + ex.Message;
            errorAt = Time.realtimeSinceStartup;
            Log.Ex("Gui." + where, ex);
        }

        /// <summary>Read a value defensively: no matter what the source throws,
        /// the cell shows its placeholder rather than an exception that blanks
        /// the whole window.</summary>
        private static object S(Func<object> read)
        {
            // A null result becomes an empty string, so Line always prints something.
            try { object v = read(); return v == null ? string.Empty : v; }
            catch (Exception ex) { return "unavailable (" + ex.GetType().Name + ")"; }
        }

        private static Rect RailRect()
        {
            // The rail is 210 wide and leaves 44 above it for the title bar and 52 below it for
            // the footer. Example: a 600-high window gives a 504-high rail.
            return new Rect(8f, 44f, 210f, win.height - 96f);
        }

        private static Rect ContentRect()
        {
            Rect rail = RailRect();
            // Starts 8 units right of the rail. Its width is the window width minus 234 (8 + 210 +
            // 8 + 8). Example: a 900-wide window gives content from x = 226 to 892.
            return new Rect(rail.xMax + 8f, 44f, win.width - rail.width - 24f, win.height - 96f);
        }

        private static void DrawRail()
        {
            Rect rail = RailRect();
            GUI.DrawTexture(rail, tPanel);

            // BeginArea/EndArea and the scroll view are closed in finally blocks, so an exception
            // cannot leave IMGUI layout groups unbalanced. Unbalanced groups would break later
            // layout in the same frame.
            GUILayout.BeginArea(new Rect(rail.x + 6f, rail.y + 6f, rail.width - 12f, rail.height - 12f));
            try
            {
                GUILayout.Label("Search settings", sRange);
                // The text field is limited to 64 characters. A new query resets the content
                // scroll to the top, because the result list changes.
                string q = GUILayout.TextField(search ?? string.Empty, 64, sField);
                if (q != search) { search = q; scroll = Vector2.zero; }
                GUILayout.Space(6f);

                railScroll = GUILayout.BeginScrollView(railScroll);
                try
                {
                    RailButton(0, "Status");
                    // Section pages take rail indices 1 to Sections.Count, matching the tab - 1
                    // lookup in DrawContent and DrawFooter.
                    for (int i = 0; i < Cfg.Sections.Count; i++) RailButton(i + 1, Cfg.Sections[i]);
                    RailButton(Cfg.Sections.Count + 1, "About");
                }
                finally { GUILayout.EndScrollView(); }
            }
            finally { GUILayout.EndArea(); }
        }

        private static void DrawContent()
        {
            Rect c = ContentRect();
            GUI.DrawTexture(c, tPanelAlt);

            GUILayout.BeginArea(new Rect(c.x + 10f, c.y + 8f, c.width - 20f, c.height - 16f));
            try
            {
                scroll = GUILayout.BeginScrollView(scroll);
                try
                {
                    // The banner stays for 30 s after the last Note and then hides, though error
                    // keeps its text for the Status page.
                    if (error != null && Time.realtimeSinceStartup - errorAt < 30f)
                    {
                        GUILayout.Label("Something failed to draw: " + error, sWarn);
                        GUILayout.Label("The rest of the window keeps working and the full error is in the BepInEx log.", sExplain);
                        GUILayout.Space(8f);
                    }
                    // A non-empty search takes priority over the selected tab. Any tab above
                    // Sections.Count falls through to About.
                    if (!string.IsNullOrEmpty(search)) DrawSearch();
                    else if (tab == 0) DrawStatus();
                    else if (tab <= Cfg.Sections.Count) DrawSection(Cfg.Sections[tab - 1]);
                    else DrawAbout();
                }
                catch (Exception ex)
                {
                    // This catch keeps the scroll view and area closing normally and puts the
                    // message in place of the page.
                    Note("page", ex);
                    GUILayout.Label("This page could not be drawn: " + ex.GetType().Name + " - " + ex.Message, sWarn);
                }
                finally { GUILayout.EndScrollView(); }
            }
            finally { GUILayout.EndArea(); }
        }

        private static void RailButton(int index, string text)
        {
            // No rail entry is highlighted while a search is shown.
            bool sel = tab == index && string.IsNullOrEmpty(search);
            if (GUILayout.Button(text, sel ? sRailSel : sRail))
            {
                tab = index;
                // Clicking any rail entry also clears the search, because a search would otherwise
                // hide the chosen page.
                search = string.Empty;
                scroll = Vector2.zero;
                confirmResetAll = false;
            }
        }

        private static void DrawFooter()
        {
            float y = win.height - 44f;
            GUI.DrawTexture(new Rect(0, y - 4f, win.width, 2f), tLine);

            float x = 10f;
            // Saves at once and clears the pending flag, so Tick does not save again.
            if (GUI.Button(new Rect(x, y, 90f, 30f), "Save", sBtn)) { Cfg.Save(); dirty = false; }
            x += 96f;
            // Clearing typed makes number boxes show the reloaded values, not text typed earlier.
            // Clock settings are reapplied because they can change on reload.
            if (GUI.Button(new Rect(x, y, 90f, 30f), "Reload", sBtn)) { Cfg.Reload(); typed.Clear(); GameClock.ApplyLiveSettings(); }
            x += 96f;

            // Only a section page, with no search shown, has a page reset.
            if (tab >= 1 && tab <= Cfg.Sections.Count && string.IsNullOrEmpty(search))
            {
                if (GUI.Button(new Rect(x, y, 140f, 30f), "Reset this page", sBtn))
                {
                    Cfg.ResetSectionToDefault(Cfg.Sections[tab - 1]);
                    // Live parts (clock, grid, path cache) take the reset values, as for one setting.
                    foreach (SettingMeta m in Cfg.InSection(Cfg.Sections[tab - 1])) AfterChange(m);
                    // Typed text would otherwise keep showing the old values in the number boxes.
                    typed.Clear();
                    MarkDirty();
                }
                x += 146f;
            }
            if (!confirmResetAll)
            {
                // The first click only arms the confirmation. The real reset needs the second
                // button, which takes this button's place.
                if (GUI.Button(new Rect(x, y, 140f, 30f), "Reset EVERYTHING", sBtn)) confirmResetAll = true;
            }
            else
            {
                if (GUI.Button(new Rect(x, y, 120f, 30f), "Yes, reset all", sBtnOn))
                {
                    Cfg.ResetAllToDefault();
                    // Every setting goes through AfterChange, so each live refresh keyed to a
                    // changed setting runs.
                    foreach (SettingMeta m in Cfg.All) AfterChange(m);
                    typed.Clear();
                    MarkDirty();
                    confirmResetAll = false;
                }
                if (GUI.Button(new Rect(x + 126f, y, 70f, 30f), "Cancel", sBtn)) confirmResetAll = false;
            }

            // "saving..." covers the time between an edit and the delayed save in Tick.
            string info = (dirty ? "saving..." : "saved") + "   |   " + Cfg.CountChangedFromDefault() + " of " + Cfg.All.Count +
                          " settings changed from default" +
                          (C.PauseWhileOpen.Value ? "   |   game paused" : string.Empty);
            GUI.Label(new Rect(win.width - 520f, y + 7f, 510f, 20f), info, sRange);
        }

        /// <summary>
        /// Current search text. An empty string means no search. Anything else, even only spaces,
        /// switches the content to DrawSearch.
        /// </summary>
        private static string search = string.Empty;

        /// <summary>For number boxes: what the player is currently typing, kept so
        /// half-typed text is not thrown away while it still parses.</summary>
        private static readonly Dictionary<SettingMeta, string> typed = new Dictionary<SettingMeta, string>();

        private static void DrawSection(string section)
        {
            GUILayout.Label(section, sHeader);
            List<SettingMeta> list = Cfg.InSection(section);
            for (int i = 0; i < list.Count; i++) DrawSetting(list[i]);
        }

        private static void DrawSearch()
        {
            // Matching is a case-insensitive substring test on label, key and explanation. A query
            // of only spaces trims to "", which every string contains, so it lists all settings.
            string q = search.Trim().ToLowerInvariant();
            GUILayout.Label("Search: \"" + search + "\"", sHeader);
            int shown = 0;
            for (int i = 0; i < Cfg.All.Count; i++)
            {
                SettingMeta m = Cfg.All[i];
                if (m.Label.ToLowerInvariant().IndexOf(q, StringComparison.Ordinal) < 0 &&
                    m.Key.ToLowerInvariant().IndexOf(q, StringComparison.Ordinal) < 0 &&
                    m.Explain.ToLowerInvariant().IndexOf(q, StringComparison.Ordinal) < 0) continue;
                // The section name is printed above each match because results from several
                // sections are mixed.
                GUILayout.Label(m.Section, sRange);
                DrawSetting(m);
                // Counts matches only to show the "no match" line.
                shown++;
            }
            if (shown == 0) GUILayout.Label("No setting matches that search.", sExplain);
        }

        private static void DrawSetting(SettingMeta m)
        {
            // Isolate a broken widget: a setting that cannot be drawn shows a
            // note in its own place instead of taking the rest of the page
            // with it.
            GUILayout.BeginVertical(sRow);
            // BeginVertical above and EndVertical in finally always pair up, even when the row
            // throws.
            try { DrawSettingRow(m); }
            catch (Exception ex)
            {
                Note("setting " + m.Key, ex);
                GUILayout.Label(m.Label + " could not be drawn: " + ex.GetType().Name, sWarn);
            }
            finally { GUILayout.EndVertical(); GUILayout.Space(4f); }
        }

        private static void DrawSettingRow(SettingMeta m)
        {
            GUILayout.BeginHorizontal();
            try
            {
                // A trailing asterisk marks a setting that differs from its default.
                GUILayout.Label(m.Label + (m.IsDefault ? string.Empty : "  *"), sLabel, GUILayout.Width(260f));
                GUILayout.Label(m.ValueString(), sValue, GUILayout.Width(120f));

                // A kind not listed gets no editing widget, only its value, reset button and text.
                switch (m.Kind)
                {
                    case SettingKind.Bool: DrawBool(m); break;
                    case SettingKind.Int: DrawInt(m); break;
                    case SettingKind.Float: DrawFloat(m); break;
                    case SettingKind.Enum: DrawEnum(m); break;
                    case SettingKind.Key: DrawKey(m); break;
                }

                GUILayout.FlexibleSpace();
                // Reset is greyed out while the setting is at its default.
                GUI.enabled = !m.IsDefault;
                if (GUILayout.Button("Reset", sBtn, GUILayout.Width(58f)))
                {
                    m.ResetToDefault();
                    typed.Remove(m);
                    MarkDirty();
                    AfterChange(m);
                }
                GUI.enabled = true;
            }
            finally
            {
                // Restored again here in case the row threw while the Reset button was disabled.
                // Otherwise every widget after it would stay disabled.
                GUI.enabled = true;
                GUILayout.EndHorizontal();
            }

            // The range line below is always shown. Only the explanation depends on the
            // ShowExplanations setting.
            if (C.ShowExplanations.Value) GUILayout.Label(m.Explain, sExplain);
            GUILayout.Label(RangeText(m), sRange);
        }

        private static string RangeText(SettingMeta m)
        {
            switch (m.Kind)
            {
                case SettingKind.Int:
                    // MinF and MaxF are floats cast to int, which drops any fraction.
                    return "Min " + (int)m.MinF + m.Suffix + "   |   Max " + (int)m.MaxF + m.Suffix +
                           "   |   Default " + m.DefaultValue + m.Suffix;
                case SettingKind.Float:
                {
                    // Decimal places follow the step size. Example: step 0.25 gives 1 place, 0.05
                    // gives 2, 0.005 gives 3. DrawFloat uses the same rule for its text box.
                    int d = m.StepF >= 1f ? 0 : m.StepF >= 0.1f ? 1 : m.StepF >= 0.01f ? 2 : 3;
                    return "Min " + m.MinF.ToString("F" + d) + m.Suffix +
                           "   |   Max " + m.MaxF.ToString("F" + d) + m.Suffix +
                           "   |   Default " + ((float)m.DefaultValue).ToString("F" + d) + m.Suffix;
                }
                case SettingKind.Bool:
                    return "Default " + ((bool)m.DefaultValue ? "ON" : "OFF");
                case SettingKind.Enum:
                    return "Choices: " + string.Join(", ", m.Choices) + "   |   Default " + m.DefaultValue;
                default:
                    return "Default " + m.DefaultValue;
            }
        }

        private static void DrawBool(SettingMeta m)
        {
            var e = (ConfigEntry<bool>)m.Entry;
            bool v = e.Value;
            // The button shows the current state, and a click flips the value.
            if (GUILayout.Button(v ? "ON" : "OFF", v ? sBtnOn : sBtn, GUILayout.Width(80f)))
            {
                e.Value = !v;
                MarkDirty();
                AfterChange(m);
            }
        }

        private static void DrawInt(SettingMeta m)
        {
            var e = (ConfigEntry<int>)m.Entry;
            int v = e.Value;
            // The minus button, slider and plus button all adjust v in the same frame. v is only
            // written back at the end, after clamping.
            if (GUILayout.Button("-", sBtn, GUILayout.Width(24f))) v--;
            float s = GUILayout.HorizontalSlider(v, m.MinF, m.MaxF, GUILayout.Width(220f), GUILayout.Height(20f));
            // A moved slider is rounded to a whole number. Compared with the stored value, an
            // unchanged slider leaves any button step in v as it is.
            if (Mathf.RoundToInt(s) != e.Value) v = Mathf.RoundToInt(s);
            if (GUILayout.Button("+", sBtn, GUILayout.Width(24f))) v++;
            // Clamping here stops the minus and plus buttons going past the limits.
            v = Mathf.Clamp(v, (int)m.MinF, (int)m.MaxF);

            // Free typing: kept apart from the clamped value so a half-typed
            // number (a temporarily out-of-range value is normal while typing)
            // is not thrown away on every keystroke, and applied when it
            // parses to a whole number.
            string text;
            // Uses the saved typed text when there is some, otherwise the stored value in
            // invariant culture.
            if (!typed.TryGetValue(m, out text) || text == null)
                text = e.Value.ToString(CultureInfo.InvariantCulture);
            // Allows up to 9 characters, so any typed number still fits the int range check in
            // TryParse.
            string nt = GUILayout.TextField(text, 9, sField, GUILayout.Width(70f));
            if (nt != text)
            {
                // The raw text is kept even when it does not parse, such as "-" or "" during
                // typing.
                typed[m] = nt;
                int parsed;
                // A number out of range is clamped. Example: with range 5 to 100, typing "1" on
                // the way to "12" stores 5 while the box keeps showing "1".
                if (int.TryParse(nt, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                    v = Mathf.Clamp(parsed, (int)m.MinF, (int)m.MaxF);
            }

            if (v != e.Value)
            {
                e.Value = v;
                // When the change came from the slider or buttons rather than typing, the box text
                // is replaced with the new value so it matches.
                if (nt == text) typed[m] = v.ToString(CultureInfo.InvariantCulture);
                MarkDirty();
                AfterChange(m);
            }
        }

        private static void DrawFloat(SettingMeta m)
        {
            var e = (ConfigEntry<float>)m.Entry;
            float v = e.Value;
            // A step of zero or less falls back to 0.01, which keeps the division below finite.
            float step = m.StepF > 0f ? m.StepF : 0.01f;
            float s = GUILayout.HorizontalSlider(v, m.MinF, m.MaxF, GUILayout.Width(268f), GUILayout.Height(20f));
            // Only real slider movement is snapped to the step. Example: step 0.05 and slider
            // 0.537 give round(10.74) × 0.05 = 0.55. An unchanged value is not re-snapped.
            if (Mathf.Abs(s - v) > 0.000001f) v = Mathf.Round(s / step) * step;
            v = Mathf.Clamp(v, m.MinF, m.MaxF);

            int d = step >= 1f ? 0 : step >= 0.1f ? 1 : step >= 0.01f ? 2 : 3;

            string text;
            if (!typed.TryGetValue(m, out text) || text == null)
                text = e.Value.ToString("F" + d, CultureInfo.InvariantCulture);
            // Allows up to 12 characters.
            string nt = GUILayout.TextField(text, 12, sField, GUILayout.Width(70f));
            if (nt != text)
            {
                typed[m] = nt;
                float parsed;
                // NumberStyles.Float also accepts exponents, and NaN is rejected. Infinity ends up
                // at a limit through the clamp.
                if (float.TryParse(nt, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) && !float.IsNaN(parsed))
                    v = Mathf.Clamp(parsed, m.MinF, m.MaxF);
            }

            // The tiny tolerance stops float noise from causing writes and saves every frame.
            if (Mathf.Abs(v - e.Value) > 0.0000001f)
            {
                e.Value = v;
                // Same rule as in DrawInt: only changes from the slider rewrite the box text,
                // using the step's decimal places.
                if (nt == text) typed[m] = v.ToString("F" + d, CultureInfo.InvariantCulture);
                MarkDirty();
                AfterChange(m);
            }
        }

        private static void DrawEnum(SettingMeta m)
        {
            string[] names = m.Choices;
            string cur = m.Entry.BoxedValue.ToString();
            // Up to four choices are shown as a row of buttons. Longer lists use previous and next
            // arrows.
            if (names.Length <= 4)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    string n = names[i];
                    if (GUILayout.Button(n, n == cur ? sBtnOn : sBtn, GUILayout.MinWidth(70f)))
                        if (n != cur) { SetEnum(m, n); }
                }
                return;
            }

            // idx is the position of the current name, or −1 when it is not in Choices.
            int idx = Array.IndexOf(names, cur);
            if (GUILayout.Button("<", sBtn, GUILayout.Width(26f)))
                SetEnum(m, names[(idx - 1 + names.Length) % names.Length]);
            GUILayout.Label(cur, sValue, GUILayout.Width(150f));
            if (GUILayout.Button(">", sBtn, GUILayout.Width(26f)))
                SetEnum(m, names[(idx + 1) % names.Length]);
        }

        private static void SetEnum(SettingMeta m, string name)
        {
            // Parses the name back into the setting's own enum type before storing it as a boxed
            // value.
            m.Entry.BoxedValue = Enum.Parse(m.Entry.SettingType, name);
            MarkDirty();
            AfterChange(m);
        }

        private static void DrawKey(SettingMeta m)
        {
            bool binding = rebinding == m;
            // Clicking the button while it waits cancels the rebind.
            if (GUILayout.Button(binding ? "Press a key...  (Esc = cancel)" : "Change key", binding ? sBtnOn : sBtn, GUILayout.Width(220f)))
                rebinding = binding ? null : m;
        }

        private static void HandleRebindEvent()
        {
            if (rebinding == null) return;
            Event e = Event.current;
            // Only key-down events that carry a key code count. Events with KeyCode.None, such as
            // text-input events, are skipped.
            if (e == null || e.type != EventType.KeyDown || e.keyCode == KeyCode.None) return;
            if (e.keyCode != KeyCode.Escape)
            {
                // Escape cancels without storing anything. Any other key becomes the binding and
                // is saved through the normal delay.
                rebinding.Entry.BoxedValue = e.keyCode;
                MarkDirty();
            }
            rebinding = null;
            // Ends the rebind and uses up the event, so the key does nothing else in this frame.
            e.Use();
        }

        private static void AfterChange(SettingMeta m)
        {
            // These are matched by section and by exact key strings. Renaming the keys
            // without updating them here silently stops the refresh.
            if (m.Section == C.S14) GameClock.ApplyLiveSettings();
            // Cached data built for the old cell size or path settings is dropped, so it is
            // rebuilt with the new values.
            if (m.Key == "GridCellSize") Spatial.Invalidate();
            if (m.Key == "PathCache" || m.Key == "PathCacheCell") PathService.InvalidateCache();
        }

        // =====================================================================
        //  status / about
        // =====================================================================
        private static void DrawStatus()
        {
            GUILayout.Label("Status", sHeader);

            // Each group header shows an on/off word in the good colour when the feature is active
            // and in the warning colour when it is not.
            Group("No teleportation", C.NoTeleport ? "ENFORCED" : "OFF (game warps allowed)", C.NoTeleport);
            // Values are read through S, so one failing read shows a placeholder in its own cell
            // instead of stopping the page.
            Line("Warps blocked (unit kept walking instead)", S(() => Telemetry.WarpsBlocked));
            Line("Spawn / load placements allowed (not teleports)", S(() => Telemetry.WarpsAllowedAtSpawn));
            Line("Walk-outs started / finished", S(() => Telemetry.WalkOutsStarted + " / " + Telemetry.WalkOutsCompleted));
            Line("Units walked out of closing gates", S(() => Telemetry.GateWalkOuts));
            Line("Reinforcements marched from the keep", S(() => Telemetry.ReinforcementsMarched));
            // CountRegrouping also stores its result in telemetry, so that count is only refreshed
            // while this page is drawn.
            Line("Soldiers regrouping right now", S(() => CountRegrouping()));

            GUILayout.BeginHorizontal();
            GUILayout.Label("Teleport sentinel: jumps detected", sLabel, GUILayout.Width(360f));
            // Shows the count only while the sentinel setting is on. The colour still follows the
            // count, green at zero.
            GUILayout.Label(C.Sentinel.Value ? Telemetry.TeleportsDetected.ToString() : "sentinel off",
                Telemetry.TeleportsDetected == 0 ? sGood : sWarn);
            GUILayout.EndHorizontal();
            if (Telemetry.TeleportsDetected > 0) Line("Last detected jump", S(() => Telemetry.LastTeleport));

            Group("Navigation", C.Nav ? "ACTIVE" : "OFF", C.Nav);
            Line("Moves evaluated", S(() => Telemetry.MoveCalls));
            Line("Paths still computing when checked (the game would have judged these)", S(() => Telemetry.PathsPending));
            Line("Partial / invalid paths handled", S(() => Telemetry.PartialPaths + " / " + Telemetry.InvalidPaths));
            Line("Destinations moved onto walkable ground", S(() => Telemetry.DestinationsSnapped));
            Line("Stuck rescues", S(() => Telemetry.StuckRescues));
            Line("Tile routes requested / walked / failed", S(() => Telemetry.RoutesRequested + " / " + Telemetry.RoutesCompleted + " / " + Telemetry.RoutesFailed));
            Line("Destinations proven unreachable", S(() => Telemetry.Unreachable));
            Line("Formation slots pulled back onto walkable ground", S(() => Telemetry.FormationSlotsProjected));

            Group("Squads & combat", C.On ? "ACTIVE" : "OFF", C.On);
            Line("Squads on the map / managed states", S(() => Telemetry.SquadsManaged + " / " + Registry.SquadCount));
            Line("Squad thinks / plan changes", S(() => Telemetry.SquadThinks + " / " + Telemetry.DecisionChanges));
            Line("Routs / rallies", S(() => Telemetry.Routs + " / " + Telemetry.Rallies));
            Line("Breach routes planned", S(() => Telemetry.BreachPlans));
            Line("Breach routes cut short by the node budget", S(() => Telemetry.PartialPlans + "   (marched on anyway: " + Telemetry.PartialObjectives + ")"));
            Line("Objective fallbacks / waves rescued from the map edge", S(() => Telemetry.ObjectiveFallbacks + " / " + Telemetry.EdgeRecoveries));
            Line("Archer step-backs / guard responses", S(() => Telemetry.KiteMoves + " / " + Telemetry.GuardResponses));
            Line("Melee / archer / tower target picks", S(() => Telemetry.TargetPicks + " / " + Telemetry.RangedPicks + " / " + Telemetry.TowerPicks));
            Line("Footwork left / right  (the game: right only)", S(() => Telemetry.StrafeLeft + " / " + Telemetry.StrafeRight));
            Line("Flanking moves", S(() => Telemetry.FlankMoves));
            Line("Squad thinking cost last frame", S(() => Telemetry.ThinkMsLastTick.ToString("F3") + " ms"));

            try { DrawSquadTable(); } catch (Exception ex) { Note("squad table", ex); }

            Group("Performance (MEC Pro)", C.EnableCoroutineBatching.Value ? "BATCHING" : "STOCK COROUTINES", C.EnableCoroutineBatching.Value);
            Line("Coroutine clock", S(() => GameClock.WorkSegment + (GameClock.Installed ? "  (game-clock bridge installed)" : string.Empty)));
            Line("Soldier speed samples batched", S(() => Telemetry.MovementSamples + "   (" + MovementSampler.Count + " soldiers tracked)"));
            Line("Arrow samples batched", S(() => Telemetry.ProjectileSamples + "   (" + ProjectileSampler.Count + " missiles tracked)"));
            Line("Archer shots scheduled on the game clock", S(() => Telemetry.RangedShotsScheduled + "   (" + RangedScheduler.Pending + " pending)"));
            Line("Grid rebuilds / enemy queries", S(() => Telemetry.GridRebuilds + " / " + Telemetry.GridQueries));
            // Both counts are read once, so the hit rate uses the same numbers as the printed
            // pair. Example: 30 hits and 10 misses show "75% hit". With no lookups yet, no rate is
            // printed.
            int hits = Telemetry.PathCacheHits, miss = Telemetry.PathCacheMisses;
            Line("Path cache hits / misses", S(() => hits + " / " + miss + (hits + miss > 0 ? "   (" + (100f * hits / (hits + miss)).ToString("F0") + "% hit)" : string.Empty) + "   entries " + PathService.CacheCount));
            Line("Planner queue / steps last frame", S(() => Telemetry.PlannerQueue + " / " + Telemetry.PlannerNodesLastFrame));

            Group("Cross-mod link", C.LinkEnable.Value ? "LISTENING" : "OFF", C.LinkEnable.Value);
            Line("TorreNex", S(() => Link.Present("wave") ? "present" : "not running"));
            Line("Ungodly Living Economy", S(() => Link.Present("econ") ? "present" : "not running"));
            // Partner values are only listed while the partner is present. The last argument of
            // Partner is the value used when none is received.
            if (Link.Present("wave"))
                Line("  wave director / boss wave", S(() => Link.Partner("wave", "director", 1f).ToString("F2") + " / " + Link.PartnerB("wave", "isBoss", false)));
            if (Link.Present("econ"))
                Line("  town satisfaction / starving", S(() => Link.Partner("econ", "satisfaction", 0.5f).ToString("F2") + " / " + Link.PartnerB("econ", "starving", false)));

            // Health is OK only when no patch failed and no exception was counted.
            Group("Health", (Plugin.PatchesFailed.Count == 0 && Telemetry.Exceptions == 0) ? "OK" : "SEE LOG", Plugin.PatchesFailed.Count == 0 && Telemetry.Exceptions == 0);
            Line("Patches applied / failed", S(() => Plugin.PatchesApplied.Count + " / " + Plugin.PatchesFailed.Count));
            // Each failed patch is listed on its own line.
            for (int i = 0; i < Plugin.PatchesFailed.Count; i++) GUILayout.Label("  failed: " + Plugin.PatchesFailed[i], sWarn);
            Line("Errors caught (rate-limited in the log)", S(() => Telemetry.Exceptions));
            Line("Self audit", S(() => Verify.Summary));

            Group("Runtime", FieldAccess.EmitAvailable ? "FAST FIELD ACCESS" : "REFLECTION FIELD ACCESS", true);
            Line("Reflection.Emit on this runtime", S(() => FieldAccess.EmitAvailable ? "available - using generated setters" : "not available - using reflection instead (" + FieldAccess.ProbeError + ")"));
            Line("AI state", S(() => Engine.StateWord));
            Line("Subsystems", S(() => Engine.Health));
            Line("Arrow batching", S(() => ProjectileSampler.Status));
            // Read directly without S, because error is a plain field here.
            Line("Last draw problem", error == null ? "none" : error);

            GUILayout.Space(6f);
            // Clears the counters. Gauges computed each frame refill on the next draw.
            if (GUILayout.Button("Reset all counters", sBtn, GUILayout.Width(180f))) Telemetry.ResetAll();
        }

        private static int CountRegrouping()
        {
            int n = 0;
            // Only agents that are regrouping and still have a character are counted.
            foreach (AgentState st in Registry.Agents) if (st.Regrouping && st.Ch != null) n++;
            Telemetry.RegroupingNow = n;
            return n;
        }

        private static void DrawSquadTable()
        {
            EntityManager mgr = EntityManager.instance;
            // Nothing is drawn before the game's entity manager and squad list exist.
            if (mgr == null || mgr.allSquads == null) return;
            GUILayout.Space(4f);
            GUILayout.Label("Squads (first 24): side - squad - troops - morale - plan - why", sRange);
            int shown = 0;
            // At most 24 rows. Null squads and squads with no tracked state are skipped and do not
            // count toward the 24.
            for (int i = 0; i < mgr.allSquads.Count && shown < 24; i++)
            {
                Squad sq = mgr.allSquads[i];
                if (sq == null) continue;
                SquadState sst = Registry.SquadOrNull(sq);
                if (sst == null) continue;
                shown++;
                // Every team other than Enemy is labelled "Yours".
                string side = sq.team == Team.Enemy ? "Invader " : "Yours   ";
                GUILayout.Label(side + " " + Trim(sq.name, 26) + "   x" + sq.troops.Count + "   morale " +
                                sst.Morale.ToString("F2") + (sst.Broken ? " (BROKEN)" : string.Empty) + "   " +
                                sst.Intent + "   " + sst.LastWhy, sExplain);
            }
        }

        private static string Trim(string s, int n)
        {
            // Empty or null names show "?". Longer names are cut to n characters, with no
            // ellipsis.
            if (string.IsNullOrEmpty(s)) return "?";
            return s.Length <= n ? s : s.Substring(0, n);
        }

        private static void DrawAbout()
        {
            GUILayout.Label("About", sHeader);
            GUILayout.Label("Ungodly Reignfall AI v1.0.4 — ungodly madly vastly enhanced, advanced and improved pathfinding, AI behaviour and MEC Pro coroutines for Reignfall.", sLabel);
            GUILayout.Label("Author: JalvaRix (MelvaTec)", sLabel);
            GUILayout.Space(6f);
            GUILayout.Label("Hard rule: no teleportation. Every unit walks or runs everywhere. Spawning and loading a save still place units once (they have never been anywhere else), which is not a teleport. The Status page shows the independent teleport sentinel so you can check this yourself.", sExplain);
            GUILayout.Space(6f);
            // The text names the current toggle key, so a rebind shows up here.
            GUILayout.Label("Keys: " + C.ToggleKey.Value + " = this window. TorreNex uses F7 and Ungodly Living Economy uses F8; all three can be open together and pause fairly.", sExplain);
            GUILayout.Label("Works alone, or together with the other two Ungodly Reignfall mods through the shared link (section 13). Each mod only ever caps what it accepts from the others.", sExplain);
            GUILayout.Space(6f);
            GUILayout.Label("Built on: BepInEx 5 (x86), HarmonyX, MEC Pro 3.17.0 (vendored), algorithms ported from CAPN 3D Pathfinding using GOAP and Utility Intelligence v3 (with their verified defects fixed).", sExplain);
            GUILayout.Label("Settings file: BepInEx/config/com.jalvarix.ungodlyreignfallai.cfg", sRange);
        }

        // =====================================================================
        //  small drawing helpers
        // =====================================================================
        private static void Group(string title, string state, bool good)
        {
            // Starts a status group: a header on the left with a coloured state word after it.
            GUILayout.Space(8f);
            GUILayout.BeginHorizontal();
            GUILayout.Label(title, sHeader, GUILayout.Width(360f));
            GUILayout.Label(state, good ? sGood : sWarn);
            GUILayout.EndHorizontal();
        }

        private static void Line(string label, object value)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, sLabel, GUILayout.Width(460f));
            // A null value prints as an empty cell.
            GUILayout.Label(value != null ? value.ToString() : string.Empty, sValue);
            GUILayout.EndHorizontal();
        }

        // =====================================================================
        //  overlay
        // =====================================================================
        private static void DrawOverlay(float scale)
        {
            // The overlay box is 372 × 156 GUI units with a 10-unit margin from the chosen corner.
            // A corner not listed in the switch keeps the top-left position.
            float w = 372f, h = 156f;
            // Dividing by the scale keeps the box inside the screen after the GUI matrix scales it
            // up.
            float sw = Screen.width / scale, sh = Screen.height / scale;
            float x = 10f, y = 10f;
            switch (C.OverlayPos.Value)
            {
                case OverlayCorner.TopRight: x = sw - w - 10f; break;
                case OverlayCorner.BottomLeft: y = sh - h - 10f; break;
                case OverlayCorner.BottomRight: x = sw - w - 10f; y = sh - h - 10f; break;
            }
            Rect r = new Rect(x, y, w, h);
            GUI.DrawTexture(r, tBack);
            GUI.DrawTexture(new Rect(x, y, w, 2f), tAccent);

            // −1 means no think has happened yet, which is shown as "(not yet)".
            float ago = Telemetry.ThinkAt > 0 ? Time.realtimeSinceStartup - Telemetry.ThinkAt : -1f;
            string ts = Telemetry.ThinkMsLastTick.ToString("F2") + " ms" + (ago >= 0 ? " (" + ago.ToString("F1") + " s ago)" : " (not yet)");
            string text =
                "Ungodly Reignfall AI v1.0.4   " + Engine.StateWord + "\n" +
                "squads " + Telemetry.SquadsManaged + " on map / " + Registry.SquadCount + " tracked\n" +
                "routs " + Telemetry.Routs + "   plans " + Telemetry.BreachPlans + "   routes " + Telemetry.RoutesCompleted + "\n" +
                "warps blocked " + Telemetry.WarpsBlocked + "   walk-outs " + Telemetry.WalkOutsCompleted + "\n" +
                "jumps seen by sentinel " + Telemetry.TeleportsDetected + "   stuck rescues " + Telemetry.StuckRescues + "\n" +
                "think " + ts + "   planner q " + Telemetry.PlannerQueue + "\n" +
                Engine.Health;
            // All lines go into one label, so the box does not grow. The last line, Engine.Health,
            // is drawn in whatever room is left.
            GUI.Label(new Rect(x + 8f, y + 6f, w - 16f, h - 10f), text, sOverlay);
        }

        // =====================================================================
        //  styles
        // =====================================================================
        private static readonly Color CBack = new Color(0.086f, 0.094f, 0.11f, 1f);
        private static readonly Color CPanel = new Color(0.13f, 0.141f, 0.165f, 1f);
        private static readonly Color CPanelAlt = new Color(0.165f, 0.18f, 0.208f, 1f);
        private static readonly Color CAccent = new Color(0.31f, 0.62f, 0.86f, 1f);
        private static readonly Color CAccentDim = new Color(0.16f, 0.31f, 0.44f, 1f);
        private static readonly Color CText = new Color(0.902f, 0.91f, 0.925f, 1f);
        private static readonly Color CTextDim = new Color(0.647f, 0.667f, 0.702f, 1f);
        private static readonly Color CGood = new Color(0.4f, 0.78f, 0.45f, 1f);
        private static readonly Color CWarn = new Color(0.902f, 0.463f, 0.365f, 1f);

        /// <summary>
        /// One-pixel texture in one colour, stretched by styles as a flat background.
        /// HideAndDontSave keeps it out of the scene and away from Unity's unused-asset unloading.
        /// </summary>
        private static Texture2D Tex(Color c)
        {
            Texture2D t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            t.hideFlags = HideFlags.HideAndDontSave;
            t.SetPixel(0, 0, c);
            t.Apply();
            return t;
        }

        private static void EnsureStyles()
        {
            // Textures and styles are built again when the textures have been destroyed. Only the
            // styles use the new textures, so all of them are rebuilt together.
            if (styled && tBack != null) return;

            tBack = Tex(CBack);
            tPanel = Tex(CPanel);
            tPanelAlt = Tex(CPanelAlt);
            tAccent = Tex(CAccent);
            tAccentDim = Tex(CAccentDim);
            tLine = Tex(new Color(0.25f, 0.27f, 0.31f, 1f));

            // The window style copies the skin's window but uses the flat background with no
            // border or padding, so content starts at the window's 0,0.
            sWin = new GUIStyle(GUI.skin.window);
            sWin.normal.background = tBack; sWin.onNormal.background = tBack;
            sWin.focused.background = tBack; sWin.onFocused.background = tBack;
            sWin.border = new RectOffset(0, 0, 0, 0);
            sWin.padding = new RectOffset(0, 0, 0, 0);

            sTitle = Text(17, CText, FontStyle.Bold);
            sHeader = Text(15, CAccent, FontStyle.Bold);
            sLabel = Text(13, CText, FontStyle.Normal);
            sValue = Text(13, CAccent, FontStyle.Bold);
            sExplain = Text(12, CTextDim, FontStyle.Normal); sExplain.wordWrap = true;
            sRange = Text(11, CTextDim, FontStyle.Italic);
            sGood = Text(13, CGood, FontStyle.Bold);
            sWarn = Text(13, CWarn, FontStyle.Bold);
            sOverlay = Text(12, CText, FontStyle.Normal);

            sRail = Button(tPanel, tPanelAlt, CTextDim);
            sRail.alignment = TextAnchor.MiddleLeft;
            sRail.padding = new RectOffset(10, 6, 6, 6);

            sRailSel = Button(tAccentDim, tAccentDim, CText);
            sRailSel.alignment = TextAnchor.MiddleLeft;
            sRailSel.padding = new RectOffset(10, 6, 6, 6);
            sRailSel.fontStyle = FontStyle.Bold;

            sBtn = Button(tPanel, tAccentDim, CText);
            sBtnOn = Button(tAccent, tAccent, CBack); sBtnOn.fontStyle = FontStyle.Bold;
            // The text field keeps the same dark background and light text in the normal, focused
            // and hover states.
            sField = new GUIStyle(GUI.skin.textField);
            sField.normal.background = tBack; sField.focused.background = tBack; sField.hover.background = tBack;
            sField.normal.textColor = CText; sField.focused.textColor = CText; sField.hover.textColor = CText;
            sField.fontSize = 13;

            // Background for each setting row. DrawSetting wraps every row in it, which gives the
            // padded panels.
            sRow = new GUIStyle();
            sRow.normal.background = tPanel;
            sRow.padding = new RectOffset(10, 10, 6, 6);

            styled = true;
        }

        private static GUIStyle Text(int size, Color color, FontStyle fs)
        {
            // Copies the skin's label so that font and other settings carry over, then sets size,
            // style and colour. Word wrap is off unless a caller turns it on, as sExplain does.
            GUIStyle s = new GUIStyle(GUI.skin.label);
            s.fontSize = size; s.fontStyle = fs;
            s.normal.textColor = color;
            s.wordWrap = false;
            return s;
        }

        private static GUIStyle Button(Texture2D normal, Texture2D hover, Color text)
        {
            // Copies the skin's button. The "on" states get backgrounds too, and a zero border
            // lets the flat textures stretch over the whole button.
            GUIStyle s = new GUIStyle(GUI.skin.button);
            s.normal.background = normal; s.hover.background = hover;
            s.active.background = hover; s.onNormal.background = normal; s.onHover.background = hover;
            s.normal.textColor = text; s.hover.textColor = text; s.active.textColor = text;
            s.fontSize = 13;
            s.border = new RectOffset(0, 0, 0, 0);
            return s;
        }
    }
}
