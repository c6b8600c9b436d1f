/*
 * Draws an IMGUI settings panel and an optional corner status overlay, and opens or closes the
 * panel on a configured key. Tick polls Input.GetKeyDown, which reports only the frame the key
 * went down, so it needs calling every frame; it also keeps the game pause in step with the panel.
 * Draw builds styles on first use, refreshes a cached status snapshot and hands the window body to
 * DrawWindow. DrawWindow lists Cfg sections on the left and, on the right, either search hits
 * across all settings or the active section, each row drawn by DrawSetting and a kind-specific
 * editor. Static fields such as _search, _activeSection, _rebinding and the status cache carry
 * state between frames, and Init needs Cfg.Sections filled first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorreNex
{
    public static class GuiController
    {
        /// <summary>
        /// Fixed ID passed to GUILayout.Window; IMGUI uses it to track this window between frames,
        /// so it must not clash with other windows drawn in the same GUI pass.
        /// </summary>
        private const int WindowId = 1431786241;
        /// <summary>
        /// Position survives dragging, but width and height are overwritten from config in Init and
        /// on every Draw.
        /// </summary>
        private static Rect _rect = new Rect(80f, 60f, 980f, 660f);
        private static Vector2 _scrollSettings, _scrollSections;
        /// <summary>
        /// Any non-empty search text overrides the category view, and VisibleSettings then scans
        /// every setting instead of the active section.
        /// </summary>
        private static string _search = string.Empty;
        /// <summary>
        /// Stays null if Init finds no sections; while it is null and the search is empty, the
        /// right pane lists nothing.
        /// </summary>
        private static string _activeSection;
        public static bool Open;
        /// <summary>
        /// Set while waiting for a key press to assign a key setting; Tick skips the toggle key
        /// while it is set, so pressing the panel key during a rebind binds it instead of closing
        /// the panel, and Toggle clears it on close.
        /// </summary>
        private static bool _rebinding;

        // ---------- look ----------------------------------------------
        private static readonly Color CBack     = new Color(0.086f, 0.094f, 0.110f, 1f);
        private static readonly Color CPanel    = new Color(0.130f, 0.141f, 0.165f, 1f);
        private static readonly Color CPanelAlt = new Color(0.165f, 0.180f, 0.208f, 1f);
        private static readonly Color CAccent   = new Color(0.839f, 0.608f, 0.235f, 1f);
        private static readonly Color CAccentDim= new Color(0.420f, 0.318f, 0.145f, 1f);
        private static readonly Color CText     = new Color(0.902f, 0.910f, 0.925f, 1f);
        private static readonly Color CTextDim  = new Color(0.647f, 0.667f, 0.702f, 1f);
        private static readonly Color CGood     = new Color(0.400f, 0.780f, 0.450f, 1f);
        private static readonly Color CWarn     = new Color(0.902f, 0.463f, 0.365f, 1f);

        /// <summary>
        /// EnsureStyles rebuilds every texture and style whenever _texBack reads as null, even
        /// after the flag was set.
        /// </summary>
        private static bool _stylesReady;
        private static Texture2D _texBack, _texPanel, _texPanelAlt, _texAccent, _texAccentDim, _texLine;
        private static GUIStyle _stWindow, _stHeader, _stSub, _stLabel, _stExplain, _stValue;
        private static GUIStyle _stTab, _stTabOn, _stBtn, _stBtnAccent, _stRow, _stRowAlt, _stSearch, _stStatus;
        private static GUIStyle _stSectionTitle, _stToggle, _stGrid;

        /// <summary>
        /// Chooses the first section as the opening tab and seeds the window size, clamped to
        /// 520–3200 wide and 360–2000 high.
        /// </summary>
        public static void Init()
        {
            if (Cfg.Sections.Count > 0) _activeSection = Cfg.Sections[0];
            _rect.width = Mathf.Clamp(C.GuiWidth.Value, 520, 3200);
            _rect.height = Mathf.Clamp(C.GuiHeight.Value, 360, 2000);
        }

        /// <summary>
        /// Pause is applied before the key checks, so it follows config changes even when C.GuiKey
        /// is null and the key check is skipped.
        /// </summary>
        public static void Tick()
        {
            // Keep the pause in step with the panel state.
            ApplyPause();

            if (C.GuiKey == null) return;
            if (!_rebinding && Input.GetKeyDown(C.GuiKey.Value)) Toggle();
        }

        /// <summary>
        /// On close it saves when C.GuiAutoSave is set and cancels a pending rebind; pause is then
        /// reapplied at once instead of waiting for the next Tick.
        /// </summary>
        public static void Toggle()
        {
            Open = !Open;
            if (!Open)
            {
                if (C.GuiAutoSave.Value) Cfg.Save();
                _rebinding = false;
            }
            ApplyPause();
        }

        // Freeze / resume game time so the panel can be used while running.
        private static void ApplyPause()
        {
            // Without a TimeManager instance nothing is passed to Link.
            if (TimeManager.instance == null) return;
            // Pause is requested only while the panel is open and the pause-on-open option is on;
            // any other state passes false.
            bool want = Open && C.GuiPauseWhenOpen.Value;
            Link.UpdatePause(want);
        }

        // ---------- drawing --------------------------------------------

        public static void Draw()
        {
            // The overlay is drawn whether or not the panel is open, and before the scale matrix
            // is set; EnsureStyles is called in both branches because either may be the first to
            // need styles.
            if (C.DiagOverlay != null && C.DiagOverlay.Value)
            {
                EnsureStyles();
                DrawOverlay();
            }
            if (!Open) return;
            EnsureStyles();
            // Refreshing here means the status strip inside the window reads values no more than
            // 0.25 s old.
            RefreshStatus();

            // Scale goes through GUI.matrix and is clamped to 0.5–3; at 1.5 the 980-unit default
            // width covers 1470 screen pixels.
            float scale = Mathf.Clamp(C.GuiScale.Value, 0.5f, 3f);
            Matrix4x4 previous = GUI.matrix;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));

            // Re-reading the size each frame makes config edits take effect live and undoes any
            // growth GUILayout.Window applied to fit content.
            _rect.width = Mathf.Clamp(C.GuiWidth.Value, 520, 3200);
            _rect.height = Mathf.Clamp(C.GuiHeight.Value, 360, 2000);

            // The returned rect includes any drag, which is stored so the window keeps its moved
            // position.
            _rect = GUILayout.Window(WindowId, _rect, DrawWindow,
                "TorreNex  v" + Plugin.Version, _stWindow);

            // Restoring the matrix stops GUI drawn later in the frame from being scaled.
            GUI.matrix = previous;
            // Cursor is forced visible on every frame the panel is open.
            Cursor.visible = true;
        }

        /// <summary>
        /// Window callback laid out as status strip, then a row holding the 210-wide category list
        /// and the settings pane, then a button bar; every Begin must keep its matching End in the
        /// same order or IMGUI raises layout errors.
        /// </summary>
        private static void DrawWindow(int id)
        {
            GUILayout.Space(2f);

            if (C.GuiShowStatus.Value) DrawStatusStrip();

            GUILayout.BeginHorizontal();

            // ---- left: sections ----
            GUILayout.BeginVertical(_stRow, GUILayout.Width(210f));
            GUILayout.Label("CATEGORIES", _stSub);
            _scrollSections = GUILayout.BeginScrollView(_scrollSections, GUILayout.ExpandHeight(true));
            for (int i = 0; i < Cfg.Sections.Count; i++)
            {
                string section = Cfg.Sections[i];
                // A tab shows as selected only when no search is active, since a search replaces
                // the category view.
                bool on = section == _activeSection && string.IsNullOrEmpty(_search);
                // Picking a tab also clears the search and scrolls the settings pane back to the
                // top.
                if (GUILayout.Button(section, on ? _stTabOn : _stTab))
                {
                    _activeSection = section;
                    _search = string.Empty;
                    _scrollSettings = Vector2.zero;
                }
            }
            GUILayout.EndScrollView();
            GUILayout.Space(4f);
            // The footer count is asked of Cfg each time the window is drawn.
            int changed = Cfg.CountChangedFromDefault();
            GUILayout.Label(changed == 0 ? "All settings at default" : changed + " setting(s) customised", _stExplain);
            GUILayout.EndVertical();

            // ---- right: settings ----
            GUILayout.BeginVertical();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Search", _stLabel, GUILayout.Width(52f));
            string newSearch = GUILayout.TextField(_search, _stSearch, GUILayout.ExpandWidth(true));
            // Editing the search resets the scroll so results start at the top; the Clear button
            // empties the text without resetting the scroll.
            if (newSearch != _search) { _search = newSearch; _scrollSettings = Vector2.zero; }
            if (GUILayout.Button("Clear", _stBtn, GUILayout.Width(60f))) _search = string.Empty;
            GUILayout.EndHorizontal();

            GUILayout.Space(4f);
            _scrollSettings = GUILayout.BeginScrollView(_scrollSettings, GUILayout.ExpandHeight(true));

            List<SettingMeta> visible = VisibleSettings();
            if (visible.Count == 0)
            {
                GUILayout.Label("No settings match \"" + _search + "\".", _stExplain);
            }
            else
            {
                // A header is emitted whenever the section differs from the previous row's; search
                // results follow Cfg.All order, so a section heads one block only if Cfg.All keeps
                // each section's settings together.
                string lastSection = null;
                for (int i = 0; i < visible.Count; i++)
                {
                    SettingMeta m = visible[i];
                    if (m.Section != lastSection)
                    {
                        lastSection = m.Section;
                        GUILayout.Space(6f);
                        GUILayout.Label(m.Section, _stSectionTitle);
                        Separator();
                    }
                    // The position i picks the alternating row background in DrawSetting.
                    DrawSetting(m, i);
                }
            }

            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            GUILayout.Space(4f);
            GUILayout.BeginHorizontal(_stRow);
            if (GUILayout.Button("Save To Config File", _stBtnAccent, GUILayout.Width(170f)))
            {
                Cfg.Save();
                Log.Info("Configuration saved by user.");
            }
            // Hidden when no section is active; during a search it still resets _activeSection,
            // not the listed search hits.
            if (!string.IsNullOrEmpty(_activeSection) && GUILayout.Button("Reset This Category", _stBtn, GUILayout.Width(160f)))
                Cfg.ResetSectionToDefaults(_activeSection);
            if (GUILayout.Button("Reset Everything", _stBtn, GUILayout.Width(150f)))
                Cfg.ResetAllToDefaults();
            GUILayout.FlexibleSpace();
            GUILayout.Label("Toggle with " + C.GuiKey.Value, _stExplain, GUILayout.Width(180f));
            if (GUILayout.Button("Close", _stBtn, GUILayout.Width(80f))) Toggle();
            GUILayout.EndHorizontal();

            // Only the top strip is a drag handle.
            GUI.DragWindow(new Rect(0f, 0f, _rect.width, 24f));
        }

        /// <summary>
        /// Reserves a full-width rect one unit high, fills it with the line texture and leaves 3
        /// units below.
        /// </summary>
        private static void Separator()
        {
            Rect r = GUILayoutUtility.GetRect(1f, 1f, GUILayout.ExpandWidth(true));
            GUI.DrawTexture(r, _texLine);
            GUILayout.Space(3f);
        }

        // ---- visible settings (search or category) ----

        private static List<SettingMeta> VisibleSettings()
        {
            // Returns a new list for a search; with no search and no active section the result is
            // empty, otherwise Cfg.InSection supplies it.
            List<SettingMeta> list = new List<SettingMeta>();
            if (!string.IsNullOrEmpty(_search))
            {
                // string.Contains is ordinal, so the lowered query matches case-insensitively only
                // against a SearchBlob that is itself lowercase.
                string q = _search.ToLowerInvariant();
                for (int i = 0; i < Cfg.All.Count; i++)
                    if (Cfg.All[i].SearchBlob.Contains(q)) list.Add(Cfg.All[i]);
                return list;
            }
            if (string.IsNullOrEmpty(_activeSection)) return list;
            return Cfg.InSection(_activeSection);
        }

        /// <summary>
        /// A row is enabled when it has no Enabled predicate or the predicate returns true; a
        /// disabled row is still drawn, but greyed with GUI.enabled off and a note added.
        /// GUI.enabled and GUI.color are saved and put back so the next row starts from the
        /// caller's state.
        /// </summary>
        private static void DrawSetting(SettingMeta m, int index)
        {
            bool enabled = m.Enabled == null || m.Enabled();
            bool prevEnabled = GUI.enabled;
            GUI.enabled = enabled;

            // Even positions use _stRow and odd ones _stRowAlt, so rows 0, 2, 4 share one shade.
            GUILayout.BeginVertical(index % 2 == 0 ? _stRow : _stRowAlt);
            GUILayout.BeginHorizontal();
            Color labelColor = enabled ? CText : CTextDim;
            Color prevContent = GUI.color; GUI.color = labelColor;
            GUILayout.Label(m.Display, _stLabel, GUILayout.Width(250f));
            GUI.color = prevContent;

            DrawEditor(m);

            // Reset appears only for changed values; otherwise a 62-unit space keeps the rows
            // close to the same width.
            if (!m.IsDefault)
            {
                if (GUILayout.Button("Reset", _stBtn, GUILayout.Width(58f))) m.ResetToDefault();
            }
            else GUILayout.Space(62f);
            GUILayout.EndHorizontal();

            if (C.GuiShowExplanations.Value && !string.IsNullOrEmpty(m.Explain))
            {
                // A disabled row's explanation is drawn at 60% alpha.
                GUI.color = enabled ? CTextDim : new Color(CTextDim.r, CTextDim.g, CTextDim.b, 0.6f);
                GUILayout.Label(m.Explain, _stExplain);
                GUI.color = prevContent;
            }
            if (!enabled)
            {
                GUI.color = CAccentDim;
                GUILayout.Label("(inactive — a setting this one depends on is switched off)", _stExplain);
                GUI.color = prevContent;
            }
            GUILayout.EndVertical();
            GUILayout.Space(2f);
            GUI.enabled = prevEnabled;
        }

        /// <summary>
        /// Chooses an editor by m.Kind and writes BoxedValue only when the control's result differs
        /// from the current value, so frames without an edit assign nothing.
        /// </summary>
        private static void DrawEditor(SettingMeta m)
        {
            switch (m.Kind)
            {
                case SettingKind.Bool:
                {
                    // The toggle label follows the state, reading Enabled or Disabled.
                    bool cur = (bool)m.BoxedValue;
                    bool next = GUILayout.Toggle(cur, cur ? "  Enabled" : "  Disabled", _stToggle, GUILayout.Width(150f));
                    if (next != cur) m.BoxedValue = next;
                    GUILayout.FlexibleSpace();
                    break;
                }
                case SettingKind.Int:
                {
                    int cur = (int)m.BoxedValue;
                    // The slider works in floats and the result is rounded, then clamped to
                    // Min..Max cast to int before storing; with a 0–10 range a slider at 3.6
                    // stores 4.
                    float next = GUILayout.HorizontalSlider(cur, m.Min, m.Max, GUILayout.ExpandWidth(true));
                    int nextInt = Mathf.RoundToInt(next);
                    GUILayout.Label(nextInt.ToString(), _stValue, GUILayout.Width(70f));
                    if (nextInt != cur) m.BoxedValue = Mathf.Clamp(nextInt, (int)m.Min, (int)m.Max);
                    break;
                }
                case SettingKind.Float:
                {
                    float cur = (float)m.BoxedValue;
                    float next = GUILayout.HorizontalSlider(cur, m.Min, m.Max, GUILayout.ExpandWidth(true));
                    GUILayout.Label(FormatFloat(next), _stValue, GUILayout.Width(70f));
                    // Mathf.Approximately treats sub-epsilon slider noise as no edit.
                    if (!Mathf.Approximately(next, cur)) m.BoxedValue = Mathf.Clamp(next, m.Min, m.Max);
                    break;
                }
                case SettingKind.Enum:
                {
                    // An Enum setting with no EnumNames is handled as a key binding by
                    // DrawKeyRebind.
                    if (m.EnumNames == null) { DrawKeyRebind(m); break; }
                    string cur = m.BoxedValue.ToString();
                    // A current value whose name is not in EnumNames highlights the first entry.
                    int idx = Array.IndexOf(m.EnumNames, cur);
                    if (idx < 0) idx = 0;
                    // Up to 6 names sit in one row; more wrap at 4 per row, so 9 names give rows
                    // of 4, 4 and 1.
                    int cols = m.EnumNames.Length > 6 ? 4 : m.EnumNames.Length;
                    if (cols < 1) cols = 1;
                    int next = GUILayout.SelectionGrid(idx, m.EnumNames, cols, _stGrid, GUILayout.ExpandWidth(true));
                    if (next != idx)
                    {
                        // Enum.Parse turns the chosen name back into an EnumType value; a failure
                        // is logged and the value stays as it was.
                        try { m.BoxedValue = Enum.Parse(m.EnumType, m.EnumNames[next]); }
                        catch (Exception e) { Log.Ex("GUI enum set (" + m.Key + ")", e); }
                    }
                    break;
                }
                case SettingKind.String:
                {
                    string cur = (string)m.BoxedValue;
                    // A null string shows as empty, and typing stores the new text.
                    string next = GUILayout.TextField(cur ?? string.Empty, _stSearch, GUILayout.ExpandWidth(true));
                    if (next != cur) m.BoxedValue = next;
                    break;
                }
            }
        }

        /// <summary>
        /// Clicking the button sets the shared _rebinding flag; on later GUI events the next
        /// KeyDown carrying a real key is stored as the value, and Escape cancels without changing
        /// it. e.Use() consumes the event so other controls do not also react to that key. The flag
        /// is shared, so while it is set every key row drawn shows the prompt and the first one to
        /// see the key takes it.
        /// </summary>
        private static void DrawKeyRebind(SettingMeta m)
        {
            if (_rebinding)
            {
                GUILayout.Label("Press any key...", _stValue, GUILayout.ExpandWidth(true));
                Event e = Event.current;
                if (e != null && e.type == EventType.KeyDown && e.keyCode != KeyCode.None && e.keyCode != KeyCode.Escape)
                {
                    m.BoxedValue = e.keyCode;
                    _rebinding = false;
                    e.Use();
                }
                else if (e != null && e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
                {
                    _rebinding = false;
                    e.Use();
                }
            }
            else
            {
                if (GUILayout.Button(m.BoxedValue.ToString(), _stBtn, GUILayout.ExpandWidth(true)))
                    _rebinding = true;
            }
        }

        /// <summary>
        /// Decimals shrink as magnitude grows: 150.4 gives "150", 12.34 gives "12.3", 2.5 gives
        /// "2.50" and 0.1234 gives "0.123"; formatting follows the current culture.
        /// </summary>
        private static string FormatFloat(float v)
        {
            float a = Mathf.Abs(v);
            if (a >= 100f) return v.ToString("0");
            if (a >= 10f) return v.ToString("0.0");
            if (a >= 1f) return v.ToString("0.00");
            return v.ToString("0.000");
        }

        // ---------- status strip ----------------------------------------

        // Cached and refreshed at most four times a second.
        private static float _nextStatus;
        /// <summary>
        /// These read "-" until the first refresh fills them.
        /// </summary>
        private static string _sWave = "-";
        private static string _sTimer = "-";
        private static int _sInvaders, _sReinforcements, _sPlayerSquads;

        /// <summary>
        /// Throttled on real time, so it keeps updating while game time is paused; Draw and
        /// DrawOverlay both call it, and the shared _nextStatus limits it to one update per 0.25 s
        /// whichever runs first.
        /// </summary>
        private static void RefreshStatus()
        {
            if (Time.realtimeSinceStartup < _nextStatus) return;
            _nextStatus = Time.realtimeSinceStartup + 0.25f;

            InvasionManager inv = InvasionManager.instance;
            EntityManager em = EntityManager.instance;
            // Without an InvasionManager the status shows a placeholder and zero counts.
            if (inv == null)
            {
                _sWave = "no game in progress";
                _sTimer = "-";
                _sInvaders = _sReinforcements = _sPlayerSquads = 0;
                return;
            }
            // Endless mode drops the final wave, giving "Wave 7 (endless)" instead of "Wave 7 /
            // 20".
            int final = Composition.FinalWave(inv);
            _sWave = "Wave " + inv.currentWave + (inv.endlessMode ? " (endless)" : " / " + final)
                + (Runtime.IsBossWave(inv) ? "  —  BOSS WAVE" : string.Empty);
            _sTimer = inv.attackInProgress
                ? "assault underway (" + WaveEngine.SecondsSinceWaveStart.ToString("0") + "s)"
                : "next wave in " + Mathf.Max(0f, inv.waveTimer).ToString("0") + "s";
            // A null reinforcement list counts as zero waiting.
            _sReinforcements = inv.invasionReinforcements != null ? inv.invasionReinforcements.Count : 0;

            // Counts restart at zero each refresh; a squad is an invader if isInvader is set,
            // otherwise counted as the player's only on Team.Defenders, and null entries are
            // skipped.
            _sInvaders = 0;
            _sPlayerSquads = 0;
            if (em != null && em.allSquads != null)
            {
                for (int i = 0; i < em.allSquads.Count; i++)
                {
                    Squad s = em.allSquads[i];
                    if (s == null) continue;
                    if (s.isInvader) _sInvaders++;
                    else if (s.team == Team.Defenders) _sPlayerSquads++;
                }
            }
        }

        /// <summary>
        /// Shows the cached strings and counts from RefreshStatus plus live reads of director and
        /// wave statics in three rows, then a separator; the invader count turns the warning colour
        /// when above zero.
        /// </summary>
        private static void DrawStatusStrip()
        {
            GUILayout.BeginVertical(_stStatus);
            GUILayout.BeginHorizontal();
            Color prev = GUI.color;
            GUI.color = CAccent;
            GUILayout.Label(_sWave, _stHeader, GUILayout.Width(300f));
            GUI.color = CText;
            GUILayout.Label(_sTimer, _stLabel, GUILayout.Width(240f));
            GUI.color = _sInvaders > 0 ? CWarn : CTextDim;
            GUILayout.Label("Invaders: " + _sInvaders, _stLabel, GUILayout.Width(110f));
            GUI.color = CTextDim;
            GUILayout.Label("Waiting: " + _sReinforcements, _stLabel, GUILayout.Width(100f));
            GUI.color = CGood;
            GUILayout.Label("Your squads: " + _sPlayerSquads, _stLabel, GUILayout.Width(130f));
            GUI.color = prev;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUI.color = CTextDim;
            // The director multiplier and last decision appear only when the strategy is not Off.
            string dir = C.Director.Value == DirectorStrategy.Off
                ? "Director: off"
                : "Director: x" + AdaptiveDirector.Scalar.ToString("0.00") + " — " + AdaptiveDirector.LastDecision;
            GUILayout.Label(dir, _stExplain, GUILayout.ExpandWidth(true));
            GUI.color = prev;
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUI.color = CTextDim;
            // The skipped count shows only when above zero, and the deploying note only while a
            // spawn is running.
            GUILayout.Label("Last wave: " + Composition.LastTally
                + "   |   deployed " + WaveEngine.LastWaveSpawned + ", queued " + WaveEngine.LastWaveQueued
                + (WaveEngine.LastWaveSkipped > 0 ? ", skipped " + WaveEngine.LastWaveSkipped : string.Empty)
                + (WaveEngine.SpawnInProgress ? "   |   deploying..." : string.Empty),
                _stExplain, GUILayout.ExpandWidth(true));
            GUI.color = prev;
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            Separator();
            GUILayout.Space(2f);
        }

        // ---- always-visible corner overlay ----
        private static void DrawOverlay()
        {
            // Draws a fixed 360x130 box in the chosen corner in unscaled screen pixels, since Draw
            // sets the scale matrix only after the overlay; TopRight on a 1920-wide screen puts x
            // at 1920 - 360 - 10 = 1550.
            RefreshStatus();
            float w = 360f, h = 130f, margin = 10f;
            float x = margin, y = margin;
            switch (C.DiagCorner.Value)
            {
                case OverlayCorner.TopRight:    x = Screen.width - w - margin; y = margin; break;
                case OverlayCorner.BottomLeft:  x = margin; y = Screen.height - h - margin; break;
                case OverlayCorner.BottomRight: x = Screen.width - w - margin; y = Screen.height - h - margin; break;
                // Any other value keeps the top-left position set above.
                default: break; // TopLeft
            }
            GUI.DrawTexture(new Rect(x, y, w, h), _texBack);
            GUILayout.BeginArea(new Rect(x + 8f, y + 6f, w - 16f, h - 12f));
            Color prev = GUI.color;
            GUI.color = CAccent;
            GUILayout.Label("TorreNex", _stSub);
            GUI.color = CText;
            GUILayout.Label(_sWave, _stExplain);
            GUILayout.Label(_sTimer, _stExplain);
            // The squad cap is read live and shows 0 without an InvasionManager.
            GUILayout.Label("Invaders " + _sInvaders + "   waiting " + _sReinforcements
                + "   cap " + (InvasionManager.instance != null ? WaveEngine.ActiveSquadCap(InvasionManager.instance) : 0), _stExplain);
            GUILayout.Label("Placement attempts last wave: " + WaveEngine.LastPlacementAttempts
                + "   fronts " + WaveEngine.ActiveFronts.Count, _stExplain);
            GUI.color = prev;
            GUILayout.EndArea();
        }

        // ---------- styles ----------------------------------------------

        private static Texture2D Tex(Color c)
        {
            // Builds a 1x1 solid-colour texture for style backgrounds; Apply uploads the pixel,
            // and HideAndDontSave keeps it hidden and out of unused-asset unloading.
            Texture2D t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            t.SetPixel(0, 0, c);
            t.Apply();
            t.hideFlags = HideFlags.HideAndDontSave;
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Point;
            return t;
        }

        /// <summary>
        /// Styles copy GUI.skin, which can only be read inside a GUI call, so this runs from Draw
        /// and DrawOverlay rather than Init.
        /// </summary>
        private static void EnsureStyles()
        {
            if (_stylesReady && _texBack != null) return;
            _texBack = Tex(CBack);
            _texPanel = Tex(CPanel);
            _texPanelAlt = Tex(CPanelAlt);
            _texAccent = Tex(CAccent);
            _texAccentDim = Tex(CAccentDim);
            _texLine = Tex(new Color(0.25f, 0.27f, 0.31f, 1f));

            _stWindow = new GUIStyle(GUI.skin.window);
            _stWindow.normal.background = _texBack;
            _stWindow.onNormal.background = _texBack;
            _stWindow.normal.textColor = CAccent;
            _stWindow.onNormal.textColor = CAccent;
            _stWindow.fontSize = 14;
            _stWindow.fontStyle = FontStyle.Bold;
            _stWindow.padding = new RectOffset(10, 10, 24, 10);
            _stWindow.border = new RectOffset(2, 2, 2, 2);

            _stHeader = new GUIStyle(GUI.skin.label);
            _stHeader.fontSize = 14; _stHeader.fontStyle = FontStyle.Bold; _stHeader.normal.textColor = CAccent;
            _stHeader.wordWrap = false;

            _stSub = new GUIStyle(GUI.skin.label);
            _stSub.fontSize = 11; _stSub.fontStyle = FontStyle.Bold; _stSub.normal.textColor = CAccent;

            _stSectionTitle = new GUIStyle(GUI.skin.label);
            _stSectionTitle.fontSize = 13; _stSectionTitle.fontStyle = FontStyle.Bold; _stSectionTitle.normal.textColor = CAccent;
            _stSectionTitle.padding = new RectOffset(4, 4, 6, 4);

            _stLabel = new GUIStyle(GUI.skin.label);
            _stLabel.fontSize = 12; _stLabel.normal.textColor = CText;
            _stLabel.wordWrap = true;

            _stExplain = new GUIStyle(GUI.skin.label);
            _stExplain.fontSize = 11; _stExplain.normal.textColor = CTextDim;
            _stExplain.wordWrap = true; _stExplain.padding = new RectOffset(6, 6, 2, 4);

            _stValue = new GUIStyle(GUI.skin.label);
            _stValue.fontSize = 12; _stValue.fontStyle = FontStyle.Bold; _stValue.alignment = TextAnchor.MiddleRight;
            _stValue.normal.textColor = CAccent;

            _stTab = new GUIStyle(GUI.skin.button);
            _stTab.fontSize = 11; _stTab.alignment = TextAnchor.MiddleLeft;
            _stTab.padding = new RectOffset(8, 6, 6, 6);
            _stTab.normal.background = _texPanel; _stTab.hover.background = _texPanelAlt; _stTab.active.background = _texAccentDim;
            _stTab.normal.textColor = CTextDim; _stTab.hover.textColor = CText;

            // Copies _stTab and changes only the selected look.
            _stTabOn = new GUIStyle(_stTab);
            _stTabOn.normal.background = _texAccentDim; _stTabOn.hover.background = _texAccentDim;
            _stTabOn.normal.textColor = CAccent; _stTabOn.fontStyle = FontStyle.Bold;

            _stBtn = new GUIStyle(GUI.skin.button);
            _stBtn.fontSize = 11; _stBtn.padding = new RectOffset(8, 8, 5, 5);
            _stBtn.normal.background = _texPanelAlt; _stBtn.hover.background = _texAccentDim; _stBtn.active.background = _texAccent;
            _stBtn.normal.textColor = CText;

            // Copies _stBtn with an accent background and bold text for the save action.
            _stBtnAccent = new GUIStyle(_stBtn);
            _stBtnAccent.normal.background = _texAccentDim; _stBtnAccent.normal.textColor = CAccent; _stBtnAccent.fontStyle = FontStyle.Bold;

            _stRow = new GUIStyle(GUI.skin.box);
            _stRow.normal.background = _texPanel; _stRow.padding = new RectOffset(8, 8, 6, 6);
            _stRow.margin = new RectOffset(2, 2, 1, 1); _stRow.border = new RectOffset(1, 1, 1, 1);

            // Copies _stRow and changes only the background, giving the alternate row shade.
            _stRowAlt = new GUIStyle(_stRow);
            _stRowAlt.normal.background = _texPanelAlt;

            _stStatus = new GUIStyle(GUI.skin.box);
            _stStatus.normal.background = _texPanelAlt; _stStatus.padding = new RectOffset(10, 10, 8, 8);
            _stStatus.border = new RectOffset(1, 1, 1, 1);

            _stSearch = new GUIStyle(GUI.skin.textField);
            _stSearch.fontSize = 12; _stSearch.normal.background = _texPanel; _stSearch.focused.background = _texPanel;
            _stSearch.normal.textColor = CText; _stSearch.focused.textColor = CText;
            _stSearch.padding = new RectOffset(6, 6, 4, 4);

            // The on states colour an enabled toggle's text green.
            _stToggle = new GUIStyle(GUI.skin.toggle);
            _stToggle.fontSize = 12; _stToggle.normal.textColor = CTextDim; _stToggle.onNormal.textColor = CGood;
            _stToggle.hover.textColor = CText; _stToggle.onHover.textColor = CGood;

            // onNormal and onHover style the selected cell of the enum SelectionGrid.
            _stGrid = new GUIStyle(GUI.skin.button);
            _stGrid.fontSize = 10; _stGrid.padding = new RectOffset(4, 4, 4, 4);
            _stGrid.normal.background = _texPanel; _stGrid.hover.background = _texPanelAlt; _stGrid.onNormal.background = _texAccentDim; _stGrid.onHover.background = _texAccentDim;
            _stGrid.normal.textColor = CTextDim; _stGrid.onNormal.textColor = CAccent;

            // Set last, so a failure partway through leaves it false and the next call rebuilds.
            _stylesReady = true;
        }
    }
}
