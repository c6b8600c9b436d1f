/*
 * Draws an in-game settings and economy panel with Unity's immediate-mode GUI, so Draw and
 * everything it calls must run during an OnGUI pass. Tick flips the Open flag on the configured
 * key, saves config on close and keeps the game pause in step with the panel. Draw paints the
 * optional overlays, builds styles on first need, then lays out DrawWindow inside a scaled GUI
 * matrix. DrawWindow picks the right-hand content from the search text first and the active
 * section second. The static view state (active section, search text, scroll offsets and the key
 * entry awaiting rebind) is shared across frames and reset together whenever the user switches
 * view. Setting edits go straight into config entries, and Cfg.Save persists them.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

// The in-game settings panel, drawn with immediate-mode IMGUI: the GUI key
// opens a panel, a left column of section buttons, a scrollable right column
// of settings, a footer with Save / Reload / Reset.
//
// Besides the settings, the panel has live views. The Market tab shows every
// good's stock, price and flow per day, and the status strip shows population,
// mood, gold, net income and wave status without needing to switch tabs.
// Everything in the market tab is read straight out of Econ and Pricing.

namespace UngodlyLivingEconomy
{
    public static class GuiController
    {
        /// <summary>
        /// Fixed id handed to GUILayout.Window so IMGUI can match this window from one frame to the
        /// next; it has to differ from any other window id drawn in the same OnGUI pass.
        /// </summary>
        private const int WindowId = 1431061761;
        /// <summary>
        /// Live-view tab names all start with '▸'. DrawFooter uses that first character to tell a
        /// live view from a config section name, so a config section must not begin with it.
        /// </summary>
        private const string TabMarket  = "▸ Market";
        private const string TabTrade   = "▸ Trade";
        private const string TabLedger  = "▸ Ledger";
        private const string TabEvents  = "▸ Event Feed";

        /// <summary>
        /// Public open flag. Tick toggles it, the Close button clears it, and Draw shows the window
        /// only while it is true.
        /// </summary>
        public static bool Open;

        /// <summary>
        /// Window rectangle in unscaled GUI space. Its position follows dragging through the value
        /// GUILayout.Window returns. Its size is overwritten from config on every Draw.
        /// </summary>
        private static Rect _rect = new Rect(80f, 60f, 1080f, 700f);
        /// <summary>
        /// Holds either one of the tab names above or a config section name. DrawTabButton sets it,
        /// and it stays put while a search is active.
        /// </summary>
        private static string _activeSection = string.Empty;
        /// <summary>
        /// IMGUI scroll views keep no state of their own, so each offset has to be stored here and
        /// fed back every frame.
        /// </summary>
        private static Vector2 _scrollSections, _scrollSettings, _scrollFeed;
        /// <summary>
        /// Any non-empty text overrides the active section, and the right column shows matches
        /// across all settings instead.
        /// </summary>
        private static string _search = string.Empty;
        /// <summary>
        /// The key entry waiting for its next key press, compared by reference in DrawKey. Changing
        /// view or closing the panel clears it.
        /// </summary>
        private static ConfigEntryBase _rebinding;

        // ------------------------------------------------------------------
        // Styles. Built lazily because GUI.skin is only valid inside OnGUI.
        // ------------------------------------------------------------------

        private static bool _stylesReady;
        /// <summary>
        /// Each texture is a 1x1 solid colour that styles stretch into backgrounds and bars.
        /// </summary>
        private static Texture2D _texBack, _texPanel, _texPanelAlt, _texAccent, _texAccentDim, _texLine;
        private static Texture2D _texBad, _texWarn, _texBar, _texBarBg;
        private static GUIStyle _stWindow, _stHeader, _stSub, _stSectionTitle, _stLabel, _stExplain, _stValue;
        private static GUIStyle _stTab, _stTabOn, _stBtn, _stBtnWarn, _stRow, _stRowAlt, _stStatus;
        private static GUIStyle _stSearch, _stToggle, _stGood, _stBad, _stWarn, _stMono;

        // ------------------------------------------------------------------

        public static void Init()
        {
            // Falls back to an empty name when there are no config sections. DrawSettingsFor then
            // shows its "no settings" line for that name.
            _activeSection = Cfg.Sections.Count > 0 ? Cfg.Sections[0] : string.Empty;
            // Same clamps Draw applies each frame, so the first frame already has a sane size. For
            // example, a configured width of 200 becomes 520.
            _rect.width  = Mathf.Clamp(C.GuiWidth.Value, 520, 3200);
            _rect.height = Mathf.Clamp(C.GuiHeight.Value, 360, 2000);
        }

        /// <summary>
        /// Builds a one-pixel texture of colour c. Apply uploads the pixel to the GPU.
        /// HideAndDontSave keeps the texture out of the hierarchy and out of scene saving and
        /// unloading. Repeat wrapping with point filtering keeps the fill flat when the texture is
        /// stretched.
        /// </summary>
        private static Texture2D Tex(Color c)
        {
            Texture2D t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            t.SetPixel(0, 0, c);
            t.Apply();
            t.hideFlags = HideFlags.HideAndDontSave;
            t.wrapMode = TextureWrapMode.Repeat;
            t.filterMode = FilterMode.Point;
            return t;
        }

        private static void EnsureStyles()
        {
            // The _texBack check rebuilds everything when Unity has destroyed the textures,
            // because a destroyed Unity object compares equal to null even though _stylesReady is
            // still true.
            if (_stylesReady && _texBack != null) return;

            _texBack     = Tex(new Color(0.086f, 0.082f, 0.075f, 1f));   // clay-black panel
            _texPanel    = Tex(new Color(0.137f, 0.129f, 0.117f, 1f));   // raised button
            _texPanelAlt = Tex(new Color(0.168f, 0.157f, 0.141f, 1f));   // row accent
            _texAccent   = Tex(new Color(0.565f, 0.412f, 0.169f, 1f));   // gold line
            _texAccentDim= Tex(new Color(0.290f, 0.216f, 0.098f, 1f));   // active tab fill
            _texLine     = Tex(new Color(0.298f, 0.275f, 0.243f, 1f));   // divider
            _texBad      = Tex(new Color(0.510f, 0.220f, 0.200f, 1f));   // danger fill
            _texWarn     = Tex(new Color(0.490f, 0.392f, 0.149f, 1f));   // warning fill
            _texBar      = Tex(new Color(0.647f, 0.510f, 0.235f, 1f));   // stock bar fill
            _texBarBg    = Tex(new Color(0.204f, 0.192f, 0.176f, 1f));   // stock bar track

            Color ink    = new Color(0.898f, 0.878f, 0.831f, 1f);
            Color muted  = new Color(0.686f, 0.663f, 0.616f, 1f);
            Color gold   = new Color(0.882f, 0.757f, 0.482f, 1f);

            // Every style starts as a copy of a GUI.skin style, so properties not set here keep
            // the skin's defaults. This is why styles can only be built once OnGUI is running. The
            // 24-pixel top padding leaves room for the title bar that DrawWindow's 22-pixel drag
            // strip covers.
            _stWindow = new GUIStyle(GUI.skin.window);
            _stWindow.normal.background = _texBack;
            _stWindow.onNormal.background = _texBack;
            _stWindow.normal.textColor = gold;
            _stWindow.onNormal.textColor = gold;
            _stWindow.fontStyle = FontStyle.Bold;
            _stWindow.fontSize = 14;
            _stWindow.padding = new RectOffset(10, 10, 24, 10);
            _stWindow.border = new RectOffset(2, 2, 2, 2);

            _stHeader = new GUIStyle(GUI.skin.label);
            _stHeader.normal.textColor = gold;
            _stHeader.fontStyle = FontStyle.Bold;
            _stHeader.fontSize = 14;

            _stSub = new GUIStyle(GUI.skin.label);
            _stSub.normal.textColor = muted;
            _stSub.fontSize = 10;
            _stSub.fontStyle = FontStyle.Bold;

            _stSectionTitle = new GUIStyle(GUI.skin.label);
            _stSectionTitle.normal.textColor = gold;
            _stSectionTitle.fontStyle = FontStyle.Bold;
            _stSectionTitle.fontSize = 13;

            _stLabel = new GUIStyle(GUI.skin.label);
            _stLabel.normal.textColor = ink;
            _stLabel.fontSize = 12;
            _stLabel.wordWrap = false;

            _stExplain = new GUIStyle(GUI.skin.label);
            _stExplain.normal.textColor = muted;
            _stExplain.fontSize = 11;
            _stExplain.wordWrap = true;
            _stExplain.padding = new RectOffset(2, 6, 0, 2);

            _stValue = new GUIStyle(GUI.skin.label);
            _stValue.normal.textColor = gold;
            _stValue.fontSize = 12;
            _stValue.alignment = TextAnchor.MiddleRight;
            _stValue.fontStyle = FontStyle.Bold;

            _stMono = new GUIStyle(GUI.skin.label);
            _stMono.normal.textColor = ink;
            _stMono.fontSize = 11;
            _stMono.alignment = TextAnchor.MiddleRight;

            // These three are copies of _stMono, so they keep its right alignment and 11-point
            // size and differ only in colour. They must be built after _stMono.
            _stGood = new GUIStyle(_stMono); _stGood.normal.textColor = new Color(0.545f, 0.812f, 0.451f, 1f);
            _stBad  = new GUIStyle(_stMono); _stBad.normal.textColor  = new Color(0.878f, 0.447f, 0.404f, 1f);
            _stWarn = new GUIStyle(_stMono); _stWarn.normal.textColor = new Color(0.898f, 0.749f, 0.353f, 1f);

            _stTab = new GUIStyle(GUI.skin.button);
            _stTab.normal.background = _texPanel;
            _stTab.hover.background = _texPanelAlt;
            _stTab.active.background = _texAccentDim;
            _stTab.normal.textColor = ink;
            _stTab.hover.textColor = gold;
            _stTab.alignment = TextAnchor.MiddleLeft;
            _stTab.fontSize = 11;
            _stTab.padding = new RectOffset(8, 4, 5, 5);
            _stTab.margin = new RectOffset(0, 0, 1, 1);
            _stTab.border = new RectOffset(1, 1, 1, 1);

            // Copied from _stTab, so it must come after it. Only the fill, text colour and weight
            // change for the highlighted tab.
            _stTabOn = new GUIStyle(_stTab);
            _stTabOn.normal.background = _texAccentDim;
            _stTabOn.hover.background = _texAccentDim;
            _stTabOn.normal.textColor = gold;
            _stTabOn.fontStyle = FontStyle.Bold;

            _stBtn = new GUIStyle(GUI.skin.button);
            _stBtn.normal.background = _texPanelAlt;
            _stBtn.hover.background = _texAccentDim;
            _stBtn.active.background = _texAccent;
            _stBtn.normal.textColor = ink;
            _stBtn.hover.textColor = gold;
            _stBtn.fontSize = 11;
            _stBtn.padding = new RectOffset(8, 8, 4, 4);
            _stBtn.border = new RectOffset(1, 1, 1, 1);

            // Red variant of the normal button, used for the destructive Reset EVERYTHING action.
            _stBtnWarn = new GUIStyle(_stBtn);
            _stBtnWarn.normal.background = _texBad;
            _stBtnWarn.hover.background = _texBad;

            _stRow = new GUIStyle(GUI.skin.box);
            _stRow.normal.background = _texPanel;
            _stRow.border = new RectOffset(1, 1, 1, 1);
            _stRow.padding = new RectOffset(7, 7, 5, 5);
            _stRow.margin = new RectOffset(0, 0, 2, 2);

            // Same box with the alternate fill. Table rows alternate between _stRow and _stRowAlt
            // by index to give striping.
            _stRowAlt = new GUIStyle(_stRow);
            _stRowAlt.normal.background = _texPanelAlt;

            _stStatus = new GUIStyle(GUI.skin.box);
            _stStatus.normal.background = _texPanelAlt;
            _stStatus.normal.textColor = ink;
            _stStatus.border = new RectOffset(1, 1, 1, 1);
            _stStatus.padding = new RectOffset(8, 8, 5, 5);
            _stStatus.fontSize = 11;
            _stStatus.alignment = TextAnchor.MiddleLeft;

            _stSearch = new GUIStyle(GUI.skin.textField);
            _stSearch.normal.background = _texPanelAlt;
            _stSearch.focused.background = _texPanelAlt;
            _stSearch.normal.textColor = ink;
            _stSearch.focused.textColor = gold;
            _stSearch.fontSize = 11;
            _stSearch.padding = new RectOffset(6, 6, 4, 4);

            _stToggle = new GUIStyle(GUI.skin.toggle);
            _stToggle.normal.textColor = ink;
            _stToggle.onNormal.textColor = gold;
            _stToggle.fontSize = 11;

            _stylesReady = true;
        }

        // ------------------------------------------------------------------
        // Tick — opening, closing, pausing.
        // ------------------------------------------------------------------

        public static void Tick()
        {
            // While a key rebind is pending, the toggle key is not checked at all. This lets the
            // GUI key itself be captured as the new binding without closing the panel, and the
            // pause state is still refreshed.
            if (_rebinding != null) { Link.UpdatePause(Open && C.GuiPauseWhenOpen.Value); return; }

            if (C.GuiKey != null && Input.GetKeyDown(C.GuiKey.Value))
            {
                Open = !Open;
                // Closing through the key persists edits, which matches the Close button in the
                // footer.
                if (!Open) Cfg.Save();
            }

            // With no TimeManager instance, the method returns before touching the pause on this
            // path.
            TimeManager tm = TimeManager.instance;
            if (tm == null) return;

            Link.UpdatePause(Open && C.GuiPauseWhenOpen.Value);
        }

        // ------------------------------------------------------------------
        // Draw
        // ------------------------------------------------------------------

        public static void Draw()
        {
            // The two overlays draw whether or not the panel is open. Each one calls EnsureStyles
            // because it may be the first thing drawn.
            if (C.DiagOverlay != null && C.DiagOverlay.Value)
            {
                EnsureStyles();
                Hud.DrawDiagnostics(_stStatus, _stMono, _stSub);
            }
            if (C.HudOverlay != null && C.HudOverlay.Value)
            {
                EnsureStyles();
                Hud.DrawEconomy(_stStatus, _stMono, _stGood, _stBad, _stWarn, _stSub, _texBar, _texBarBg);
            }
            if (!Open) return;
            EnsureStyles();

            // GuiScale scales the entire window as one: it is laid out in its own
            // coordinate space and then scaled on the way out, so every offset,
            // width and piece of padding tracks together. Both edges are clamped
            // so a stray config value cannot swallow the whole screen or vanish.
            float scale = Mathf.Clamp(C.GuiScale.Value, 0.5f, 3.0f);

            // The previous matrix is saved and restored after the window. Without this, anything
            // drawn later in the same OnGUI pass would inherit the scale. For example, at scale
            // 1.5 a 1080-wide window covers 1620 screen pixels, and its x and y are scaled too.
            Matrix4x4 previous = GUI.matrix;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));

            // Size is reapplied every frame so the config values always win. Only the position
            // survives from what GUILayout.Window returns after a drag.
            _rect.width  = Mathf.Clamp(C.GuiWidth.Value, 520, 3200);
            _rect.height = Mathf.Clamp(C.GuiHeight.Value, 360, 2000);
            _rect = GUILayout.Window(WindowId, _rect, DrawWindow,
                "Ungodly Living Economy  v1.1.1   —   JalvaRix (MelvaTec)", _stWindow);

            GUI.matrix = previous;
            // Forces the cursor visible on every frame the panel is drawn, so it can be used even
            // if the game hides the cursor.
            Cursor.visible = true;
        }

        /// <summary>
        /// Window body callback for GUILayout.Window. It is a status strip over two columns: the
        /// section list on the left, and the content, search box and footer on the right.
        /// </summary>
        private static void DrawWindow(int id)
        {
            GUILayout.Space(2);
            // The strip is optional and is controlled by its own config toggle.
            if (C.GuiShowStatus.Value) DrawStatusStrip();

            GUILayout.BeginHorizontal();

            // ----- left: sections -------------------------------------------------
            GUILayout.BeginVertical(_stRow, GUILayout.Width(206));

            GUILayout.Label("LIVE VIEWS", _stSub);
            DrawTabButton(TabMarket);
            DrawTabButton(TabTrade);
            DrawTabButton(TabLedger);
            DrawTabButton(TabEvents);

            GUILayout.Space(6);
            GUILayout.Label("SETTINGS", _stSub);
            _scrollSections = GUILayout.BeginScrollView(_scrollSections, GUILayout.ExpandHeight(true));
            // One button per config section, inside their own scroll view so a long list does not
            // push the footer off the window.
            for (int i = 0; i < Cfg.Sections.Count; i++) DrawTabButton(Cfg.Sections[i]);
            GUILayout.EndScrollView();

            GUILayout.Space(4);
            // Recounted on every frame the window draws, so the note updates as soon as a value
            // moves off or back to its default.
            int changed = Cfg.CountChangedFromDefault();
            GUILayout.Label(changed == 0 ? "All settings at default" : changed + " setting(s) customised", _stExplain);

            GUILayout.EndVertical();

            // ----- right: content -------------------------------------------------
            GUILayout.BeginVertical();

            GUILayout.BeginHorizontal();
            GUILayout.Label(_activeSection, _stSectionTitle, GUILayout.Width(230));
            GUILayout.FlexibleSpace();
            GUILayout.Label("Search", _stSub, GUILayout.Width(44));
            // IMGUI returns the edited text. Comparing it with the stored query detects an actual
            // keystroke.
            string s = GUILayout.TextField(_search, _stSearch, GUILayout.Width(220));
            // A new query resets the scroll so results start at the top.
            // Leaving the shown rows also ends a pending rebind.
            if (s != _search) { _search = s; _scrollSettings = Vector2.zero; _rebinding = null; }
            // Clear leaves the scroll offset as it is, unlike a typed change.
            if (GUILayout.Button("Clear", _stBtn, GUILayout.Width(52))) { _search = string.Empty; _rebinding = null; }
            GUILayout.EndHorizontal();

            Rule();

            _scrollSettings = GUILayout.BeginScrollView(_scrollSettings, GUILayout.ExpandHeight(true));

            // Search has priority over the selected tab. Any section name that is not one of the
            // four live views is treated as a config section.
            if (!string.IsNullOrEmpty(_search)) DrawSearchResults();
            else if (_activeSection == TabMarket) DrawMarketTab();
            else if (_activeSection == TabTrade)  DrawTradeTab();
            else if (_activeSection == TabLedger) DrawLedgerTab();
            else if (_activeSection == TabEvents) DrawEventsTab();
            else DrawSettingsFor(_activeSection);

            GUILayout.EndScrollView();
            Rule();
            DrawFooter();

            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            // Called last so the controls above get their events first. The 100000 width covers
            // the title strip of any window width.
            GUI.DragWindow(new Rect(0, 0, 100000, 22));
        }

        /// <summary>
        /// A tab shows as selected only when it matches the active section and no search is
        /// running, because a search replaces the tab's content. Clicking clears the search, scroll
        /// and pending rebind so the new tab starts fresh.
        /// </summary>
        private static void DrawTabButton(string name)
        {
            bool on = (name == _activeSection && string.IsNullOrEmpty(_search));
            if (GUILayout.Button(name, on ? _stTabOn : _stTab))
            {
                _activeSection = name;
                _search = string.Empty;
                _scrollSettings = Vector2.zero;
                _rebinding = null;
            }
        }

        /// <summary>
        /// Draws a one-pixel horizontal divider with three pixels of space on each side.
        /// </summary>
        private static void Rule()
        {
            GUILayout.Space(3);
            // The rectangle is reserved on every event so layout and repaint agree. The texture is
            // drawn only on Repaint, and only once the styles have created it.
            Rect r = GUILayoutUtility.GetRect(1f, 1f, GUILayout.ExpandWidth(true));
            if (Event.current.type == EventType.Repaint && _texLine != null)
                GUI.DrawTexture(r, _texLine);
            GUILayout.Space(3);
        }

        // ------------------------------------------------------------------
        // Status strip — always visible, so you never have to leave a tab to
        // find out how the economy is doing.
        // ------------------------------------------------------------------

        private static void DrawStatusStrip()
        {
            // Shows only a notice when no economy is running. Otherwise it shows a row of live
            // figures, with the mod's on/off state pushed to the far right.
            GUILayout.BeginHorizontal(_stStatus);

            if (!Rt.EconomyLive)
            {
                GUILayout.Label("No game running — settings can still be edited and will apply when you start one.", _stLabel);
            }
            else
            {
                GUILayout.Label("Pop " + Econ.Population, _stLabel, GUILayout.Width(78));
                GUILayout.Label("Workers " + Econ.WorkerCount, _stLabel, GUILayout.Width(92));
                // Unrest overrides the mood figure and colours it red. Above 0.7 it is green;
                // otherwise amber. For example, 0.65 shows "Mood 65%" in amber.
                GUIStyle mood = Econ.InUnrest ? _stBad : (Econ.Satisfaction > 0.7f ? _stGood : _stWarn);
                GUILayout.Label("Mood " + (Econ.Satisfaction * 100f).ToString("F0") + "%", mood, GUILayout.Width(88));
                GUILayout.Label("Eff " + (Econ.Efficiency * 100f).ToString("F0") + "%", _stMono, GUILayout.Width(74));

                float gold = Rt.Gold;
                // Gold is floored for display, so -0.4 shows as "Gold -1" and turns red because it
                // is below zero.
                GUILayout.Label("Gold " + Mathf.FloorToInt(gold), gold < 0f ? _stBad : _stMono, GUILayout.Width(104));

                // Reads 0 when the town manager or its stats are not available yet, which shows as
                // "+0".
                int income = TownManager.instance != null && TownManager.instance.stats != null
                    ? TownManager.instance.stats.goldIncome : 0;
                GUILayout.Label("Net " + (income >= 0 ? "+" : string.Empty) + income,
                    income >= 0 ? _stGood : _stBad, GUILayout.Width(80));

                GUILayout.Label("Wave " + Rt.CurrentWave + (Rt.EndlessMode ? " (endless)" : string.Empty),
                    _stMono, GUILayout.Width(110));

                // At most one alert appears, in priority order: attack, then starvation, then
                // unrest.
                if (Rt.AttackInProgress)      GUILayout.Label("UNDER ATTACK", _stBad, GUILayout.Width(110));
                else if (Econ.Starving)       GUILayout.Label("STARVING", _stBad, GUILayout.Width(90));
                else if (Econ.InUnrest)       GUILayout.Label("UNREST", _stWarn, GUILayout.Width(80));
            }

            GUILayout.FlexibleSpace();
            GUILayout.Label(C.MasterEnable.Value ? "MOD ON" : "MOD OFF",
                C.MasterEnable.Value ? _stGood : _stBad, GUILayout.Width(66));

            GUILayout.EndHorizontal();
            GUILayout.Space(3);
        }

        // ------------------------------------------------------------------
        // Settings rendering
        // ------------------------------------------------------------------

        private static void DrawSettingsFor(string section)
        {
            // Draws every setting registered under the section, in list order. The row index
            // drives the striping.
            List<SettingMeta> list = Cfg.InSection(section);
            if (list.Count == 0) { GUILayout.Label("This section has no settings.", _stExplain); return; }
            for (int i = 0; i < list.Count; i++) DrawSetting(list[i], i);
        }

        private static void DrawSearchResults()
        {
            // The query and every field are lower-cased with the invariant culture before an
            // ordinal substring test. This makes the match case-insensitive over key, label,
            // explanation and section. For example, "tax" matches a label "Tax Rate".
            string q = _search.ToLowerInvariant();
            int shown = 0;
            for (int i = 0; i < Cfg.All.Count; i++)
            {
                SettingMeta m = Cfg.All[i];
                if (m.Key.ToLowerInvariant().IndexOf(q, System.StringComparison.Ordinal) < 0
                    && m.Label.ToLowerInvariant().IndexOf(q, System.StringComparison.Ordinal) < 0
                    && m.Explain.ToLowerInvariant().IndexOf(q, System.StringComparison.Ordinal) < 0
                    && m.Section.ToLowerInvariant().IndexOf(q, System.StringComparison.Ordinal) < 0) continue;

                GUILayout.Label(m.Section, _stSub);
                // The count of shown rows is passed instead of i, so striping alternates over the
                // matches rather than over all settings.
                DrawSetting(m, shown);
                shown++;
                // Stops after 80 matches so a short query such as one letter does not lay out the
                // whole config every frame.
                if (shown >= 80) { GUILayout.Label("More matches exist — narrow the search.", _stExplain); break; }
            }
            if (shown == 0) GUILayout.Label("Nothing matched \"" + _search + "\".", _stExplain);
        }

        private static void DrawSetting(SettingMeta m, int index)
        {
            // Even indexes use the base fill and odd ones the alternate fill.
            GUIStyle row = (index % 2 == 0) ? _stRow : _stRowAlt;
            GUILayout.BeginVertical(row);

            GUILayout.BeginHorizontal();
            GUILayout.Label(m.Label, _stLabel, GUILayout.Width(210));

            // A setting whose kind matches none of these cases shows only its label, Reset button
            // and explanation.
            switch (m.Kind)
            {
                case SettingKind.Bool:  DrawBool(m);  break;
                case SettingKind.Int:   DrawInt(m);   break;
                case SettingKind.Float: DrawFloat(m); break;
                case SettingKind.Enum:  DrawEnum(m);  break;
                case SettingKind.Key:   DrawKey(m);   break;
            }

            GUILayout.Space(6);
            // Greys out Reset while the value is already at its default. GUI.enabled is restored
            // right after so the following controls are not disabled.
            GUI.enabled = !m.IsDefault;
            if (GUILayout.Button("Reset", _stBtn, GUILayout.Width(54))) m.ResetToDefault();
            GUI.enabled = true;
            GUILayout.EndHorizontal();

            GUILayout.Label(m.Explain, _stExplain);
            GUILayout.EndVertical();
        }

        private static void DrawBool(SettingMeta m)
        {
            // The cast relies on Kind matching the entry's real type. A mismatch throws
            // InvalidCastException in the middle of layout.
            ConfigEntry<bool> e = (ConfigEntry<bool>)m.Entry;
            bool v = GUILayout.Toggle(e.Value, e.Value ? " Enabled" : " Disabled", _stToggle, GUILayout.Width(110));
            if (v != e.Value) e.Value = v;   // IMGUI only writes back on a REAL change — never a per-frame no-op write
            GUILayout.FlexibleSpace();
            GUILayout.Label("default " + (bool)m.DefaultValue, _stSub, GUILayout.Width(96));
        }

        private static void DrawInt(SettingMeta m)
        {
            ConfigEntry<int> e = (ConfigEntry<int>)m.Entry;
            // The slider works in floats, so its result is rounded and clamped back to the integer
            // range. For example, with a range of 0..10, dragging to 3.6 stores 4.
            float f = GUILayout.HorizontalSlider(e.Value, m.MinF, m.MaxF, GUILayout.MinWidth(180));
            int stepped = Mathf.Clamp(Mathf.RoundToInt(f), (int)m.MinF, (int)m.MaxF);
            if (stepped != e.Value) e.Value = stepped;

            // The box shows the stored value on every frame. Text that does not parse (empty, "-",
            // letters) changes nothing and reverts on the next frame. A typed 250 against a
            // maximum of 100 stores 100.
            string txt = GUILayout.TextField(e.Value.ToString(), _stSearch, GUILayout.Width(72));
            int parsed;
            if (int.TryParse(txt, out parsed))
            {
                parsed = Mathf.Clamp(parsed, (int)m.MinF, (int)m.MaxF);
                if (parsed != e.Value) e.Value = parsed;
            }

            GUILayout.Label(m.Suffix, _stSub, GUILayout.Width(52));
            GUILayout.Label("[" + (int)m.MinF + " .. " + (int)m.MaxF + "]", _stSub, GUILayout.Width(118));
        }

        private static void DrawFloat(SettingMeta m)
        {
            ConfigEntry<float> e = (ConfigEntry<float>)m.Entry;
            float f = GUILayout.HorizontalSlider(e.Value, m.MinF, m.MaxF, GUILayout.MinWidth(180));
            // A missing or non-positive step falls back to hundredths.
            float step = m.StepF > 0f ? m.StepF : 0.01f;
            // Snaps the slider value to the nearest multiple of step, then clamps it. For example,
            // with step 0.05 a slider reading of 0.37 becomes 0.35.
            float snapped = Mathf.Clamp(Mathf.Round(f / step) * step, m.MinF, m.MaxF);
            // Writes only when the snapped value is more than 0.4 step away. An off-grid typed
            // value such as 0.34 with step 0.05 snaps to 0.35, lies only 0.01 away, and so
            // survives the slider pass untouched.
            if (Mathf.Abs(snapped - e.Value) > step * 0.4f) e.Value = snapped;

            // The number of display decimals follows the step size: a step of 0.25 gives one
            // decimal, 0.05 gives two and 0.005 gives three.
            int decimals = step >= 1f ? 0 : (step >= 0.1f ? 1 : (step >= 0.01f ? 2 : 3));
            string shown = e.Value.ToString("F" + decimals);
            string txt = GUILayout.TextField(shown, _stSearch, GUILayout.Width(72));
            float parsed;
            // Only typed text is parsed, so the rounded display never writes itself back.
            if (txt != shown && float.TryParse(txt, out parsed))
            {
                // Typed values are clamped but not snapped, so they may sit between steps. The
                // 1e-4 tolerance avoids rewriting a value that differs only by float noise.
                parsed = Mathf.Clamp(parsed, m.MinF, m.MaxF);
                if (Mathf.Abs(parsed - e.Value) > 1e-4f) e.Value = parsed;
            }

            GUILayout.Label(m.Suffix, _stSub, GUILayout.Width(52));
            GUILayout.Label("[" + m.MinF.ToString("F" + decimals) + " .. " + m.MaxF.ToString("F" + decimals) + "]",
                _stSub, GUILayout.Width(118));
        }

        private static void DrawEnum(SettingMeta m)
        {
            // The current value is matched against Choices by its string name. An unknown or null
            // value falls back to index 0, so the arrows step from the first choice.
            string cur = m.Entry.BoxedValue != null ? m.Entry.BoxedValue.ToString() : string.Empty;
            string[] choices = m.Choices;
            int idx = Array.IndexOf(choices, cur);
            if (idx < 0) idx = 0;

            if (GUILayout.Button("◀", _stBtn, GUILayout.Width(30)))
            {
                // Wraps backwards. With three choices at index 0, the left arrow gives (0 - 1 + 3)
                // % 3 = 2, the last choice.
                idx = (idx - 1 + choices.Length) % choices.Length;
                SetEnum(m, choices[idx]);
            }
            // Shows the value read before any click this frame, so the new choice appears on the
            // next frame.
            GUILayout.Label(cur, _stValue, GUILayout.Width(150));
            if (GUILayout.Button("▶", _stBtn, GUILayout.Width(30)))
            {
                idx = (idx + 1) % choices.Length;
                SetEnum(m, choices[idx]);
            }
            GUILayout.FlexibleSpace();
            GUILayout.Label("default " + m.DefaultValue, _stSub, GUILayout.Width(150));
        }

        /// <summary>
        /// Converts the choice name into a value of the entry's own enum type. A parse or
        /// assignment failure is logged instead of escaping out of the GUI pass.
        /// </summary>
        private static void SetEnum(SettingMeta m, string name)
        {
            try
            {
                Type t = m.Entry.SettingType;
                m.Entry.BoxedValue = Enum.Parse(t, name);
            }
            catch (Exception e) { Log.Ex("GUI.SetEnum", e); }
        }

        private static void DrawKey(SettingMeta m)
        {
            ConfigEntry<KeyCode> e = (ConfigEntry<KeyCode>)m.Entry;

            // Only the entry whose Rebind button was pressed shows the capture prompt. Every other
            // key row keeps its normal display.
            if (_rebinding == e)
            {
                GUILayout.Label("Press any key… (Escape cancels)", _stValue, GUILayout.Width(240));
                Event ev = Event.current;
                // IMGUI also sends KeyDown events with KeyCode.None for typed characters, so those
                // are skipped. Escape ends the capture without changing the binding, and Use
                // consumes the event so no other control reacts to that key.
                if (ev != null && ev.type == EventType.KeyDown && ev.keyCode != KeyCode.None)
                {
                    if (ev.keyCode != KeyCode.Escape) e.Value = ev.keyCode;
                    _rebinding = null;
                    ev.Use();
                }
            }
            else
            {
                GUILayout.Label(e.Value.ToString(), _stValue, GUILayout.Width(150));
                // Only starts the capture. The binding changes on a later frame, when DrawKey sees
                // the key press.
                if (GUILayout.Button("Rebind", _stBtn, GUILayout.Width(74))) _rebinding = e;
            }
            GUILayout.FlexibleSpace();
            GUILayout.Label("default " + m.DefaultValue, _stSub, GUILayout.Width(120));
        }

        // ------------------------------------------------------------------
        // Market tab. Read straight out of Econ/Pricing, so it is exactly
        // what the simulation acts on.
        // ------------------------------------------------------------------

        private static void DrawMarketTab()
        {
            // Every figure below comes from the running economy, so the table is replaced by a
            // hint when none is live.
            if (!Rt.EconomyLive)
            {
                GUILayout.Label("Start or load a game to see the market.", _stExplain);
                return;
            }

            GUILayout.Label("Live market. Stock is what you hold, Target is the reserve your town wants, " +
                "Price is what one unit is worth right now, and Flow is net units per day — negative means you are " +
                "burning through it faster than you make it.", _stExplain);
            GUILayout.Space(3);

            // header row
            GUILayout.BeginHorizontal(_stRowAlt);
            GUILayout.Label("GOOD", _stSub, GUILayout.Width(110));
            GUILayout.Label("STOCK", _stSub, GUILayout.Width(64));
            GUILayout.Label("TARGET", _stSub, GUILayout.Width(64));
            GUILayout.Label("CAP", _stSub, GUILayout.Width(64));
            GUILayout.Label("FILL", _stSub, GUILayout.Width(120));
            GUILayout.Label("PRICE", _stSub, GUILayout.Width(70));
            GUILayout.Label("BASE", _stSub, GUILayout.Width(60));
            GUILayout.Label("FLOW/DAY", _stSub, GUILayout.Width(84));
            GUILayout.Label("STATE", _stSub, GUILayout.Width(80));
            GUILayout.EndHorizontal();

            // Walks the fixed commodity list. Goods with no economy record are skipped, but
            // striping still follows i, so a skipped good leaves two neighbouring rows with the
            // same fill.
            for (int i = 0; i < Rt.Commodities.Length; i++)
            {
                Commodity c = Econ.Get(Rt.Commodities[i]);
                if (c == null) continue;
                GUILayout.BeginHorizontal(i % 2 == 0 ? _stRow : _stRowAlt);

                GUILayout.Label(c.Name, _stLabel, GUILayout.Width(110));
                GUILayout.Label(c.Stock.ToString(), _stMono, GUILayout.Width(64));
                GUILayout.Label(c.Target.ToString(), _stMono, GUILayout.Width(64));
                // A capacity of zero or less is shown as the infinity sign.
                GUILayout.Label(c.Capacity > 0 ? c.Capacity.ToString() : "∞", _stMono, GUILayout.Width(64));

                // fill bar — stock against target, capped at 200% so a deep surplus still reads
                Rect bar = GUILayoutUtility.GetRect(114f, 12f, GUILayout.Width(114));
                // The bar's rectangle is reserved on every event to keep the layout stable, and
                // drawn only on Repaint.
                if (Event.current.type == EventType.Repaint)
                {
                    GUI.DrawTexture(bar, _texBarBg);
                    // Half the bar means stock equals target, and a full bar means twice the
                    // target or more. For example, StockRatio 1.0 fills 50% of the bar, and 3.0 is
                    // clamped to full.
                    float ratio = Mathf.Clamp01(c.StockRatio / 2f);
                    Rect fill = new Rect(bar.x, bar.y, bar.width * ratio, bar.height);
                    // The bar is red when the good is short, amber when in surplus, and gold
                    // otherwise. Shortage takes precedence.
                    GUI.DrawTexture(fill, c.IsShort ? _texBad : (c.IsSurplus ? _texWarn : _texBar));
                }
                GUILayout.Space(6);

                // A price more than 10% above base is amber and more than 10% below is green. For
                // example, with base 2.00, a price of 2.30 exceeds 2.20 and turns amber.
                GUIStyle priceStyle = c.Price > c.BasePrice * 1.1f ? _stWarn : (c.Price < c.BasePrice * 0.9f ? _stGood : _stMono);
                GUILayout.Label(c.Price.ToString("F2"), priceStyle, GUILayout.Width(70));
                GUILayout.Label(c.BasePrice.ToString("F2"), _stSub, GUILayout.Width(60));

                // Zero flow counts as non-negative, so it shows as "+0.0" in green.
                float flow = c.NetFlowPerDay;
                GUILayout.Label((flow >= 0f ? "+" : string.Empty) + flow.ToString("F1"),
                    flow >= 0f ? _stGood : _stBad, GUILayout.Width(84));

                string state = c.IsShort ? "SHORT" : (c.IsSurplus ? "SURPLUS" : "ok");
                GUILayout.Label(state, c.IsShort ? _stBad : (c.IsSurplus ? _stWarn : _stMono), GUILayout.Width(80));

                GUILayout.EndHorizontal();
            }

            GUILayout.Space(6);
            GUILayout.BeginHorizontal(_stStatus);
            GUILayout.Label("Stockpile value " + Pricing.StockpileValue().ToString("F0") + "g", _stLabel, GUILayout.Width(190));
            GUILayout.Label("Prosperity " + (Pricing.ProsperityIndex() * 100f).ToString("F0") + "%", _stLabel, GUILayout.Width(150));
            GUILayout.Label("Caravans " + Econ.CaravanCount, _stLabel, GUILayout.Width(120));
            // Time left until the next caravan on the GameClock.SegmentNow clock, floored at zero
            // so an overdue caravan reads 0 rather than a negative count.
            float untilSend = Mathf.Max(0f, Econ.NextCaravanAt - GameClock.SegmentNow);
            GUILayout.Label(Trade.RoadsOpen ? "Next caravan in " + untilSend.ToString("F0") + "s" : "Roads closed",
                Trade.RoadsOpen ? _stMono : _stBad);
            GUILayout.EndHorizontal();
        }

        // ------------------------------------------------------------------
        // Trade tab — manual buying and selling at the live market.
        // ------------------------------------------------------------------

        private static int _tradeAmountIndex = 2;
        /// <summary>
        /// Preset trade sizes. The starting index 2 selects 10 units.
        /// </summary>
        private static readonly int[] _tradeAmounts = { 1, 5, 10, 25, 100 };

        private static void DrawTradeTab()
        {
            if (!Rt.EconomyLive)
            {
                GUILayout.Label("Start or load a game to trade.", _stExplain);
                return;
            }

            // When manual trade is disabled in config, the tab explains how to re-enable it and
            // draws no controls.
            if (!C.AllowManualTrade.Value)
            {
                GUILayout.Label("Manual trading is switched off in section 10 - Trade and Caravans. " +
                    "Turn 'Manual Trading' back on to deal here.", _stExplain);
                return;
            }

            GUILayout.Label("Deal at live market prices. You always sell for less than you buy — the gap is the " +
                "merchant's margin from section 10, and it is what stops trade being free money. " +
                "Selling is blocked below the reserve floor, and buying is blocked by your storage " +
                "capacity and your debt limit.", _stExplain);

            GUILayout.BeginHorizontal(_stStatus);
            GUILayout.Label("Trade amount", _stLabel, GUILayout.Width(100));
            for (int i = 0; i < _tradeAmounts.Length; i++)
            {
                // The selected amount reuses the highlighted-tab style so it reads as pressed.
                if (GUILayout.Button(_tradeAmounts[i].ToString(), i == _tradeAmountIndex ? _stTabOn : _stBtn, GUILayout.Width(52)))
                    _tradeAmountIndex = i;
            }
            GUILayout.FlexibleSpace();
            GUILayout.Label("Gold " + Mathf.FloorToInt(Rt.Gold), Rt.Gold < 0f ? _stBad : _stMono, GUILayout.Width(110));
            GUILayout.Label("Margin " + C.MerchantMargin.Value.ToString("F0") + "%", _stMono, GUILayout.Width(100));
            GUILayout.EndHorizontal();

            if (!Trade.RoadsOpen)
                GUILayout.Label("The roads are closed while an attack is in progress. No trade is possible until the wave is over.", _stExplain);

            GUILayout.Space(4);

            // One amount applies to every row's Sell and Buy buttons on this frame.
            int amount = _tradeAmounts[_tradeAmountIndex];

            GUILayout.BeginHorizontal(_stRowAlt);
            GUILayout.Label("GOOD", _stSub, GUILayout.Width(110));
            GUILayout.Label("STOCK", _stSub, GUILayout.Width(64));
            GUILayout.Label("SELL @", _stSub, GUILayout.Width(70));
            GUILayout.Label("BUY @", _stSub, GUILayout.Width(70));
            GUILayout.Label("ACTION", _stSub, GUILayout.Width(200));
            GUILayout.Label("POLICY", _stSub, GUILayout.Width(120));
            GUILayout.EndHorizontal();

            // Road state is read once per frame and shared by every row's buttons.
            bool open = Trade.RoadsOpen;

            for (int i = 0; i < Rt.Commodities.Length; i++)
            {
                ResourceType r = Rt.Commodities[i];
                Commodity c = Econ.Get(r);
                if (c == null) continue;

                GUILayout.BeginHorizontal(i % 2 == 0 ? _stRow : _stRowAlt);

                GUILayout.Label(c.Name, _stLabel, GUILayout.Width(110));
                GUILayout.Label(c.Stock.ToString(), _stMono, GUILayout.Width(64));
                GUILayout.Label(c.SellPrice.ToString("F2"), _stGood, GUILayout.Width(70));
                GUILayout.Label(c.BuyPrice.ToString("F2"), _stBad, GUILayout.Width(70));

                // Selling is enabled when at least one unit sits above the reserve floor, not when
                // the whole amount does. For example, stock 30 with a floor of 25 still enables
                // "Sell 100".
                GUI.enabled = open && c.Stock - C.TradeReserveFloor.Value >= 1;
                if (GUILayout.Button("Sell " + amount + "  (+" + Trade.QuoteSell(r, amount).ToString("F0") + "g)", _stBtn, GUILayout.Width(148)))
                    Trade.SellManual(r, amount);

                // Buying is enabled only when the gold above the gold floor covers the full quote.
                // For example, with gold 120, a floor of 0 and a quote of 130, the button is
                // disabled.
                GUI.enabled = open && Rt.Gold - C.GoldFloor.Value >= Trade.QuoteBuy(r, amount);
                if (GUILayout.Button("Buy " + amount + "  (-" + Trade.QuoteBuy(r, amount).ToString("F0") + "g)", _stBtn, GUILayout.Width(148)))
                    Trade.BuyManual(r, amount);
                // Restores GUI.enabled so the policy label and later rows are not greyed out.
                GUI.enabled = true;

                GUILayout.Label(c.PolicyValue.ToString(), _stSub, GUILayout.Width(120));

                GUILayout.EndHorizontal();
            }
        }

        // ------------------------------------------------------------------
        // Ledger tab
        // ------------------------------------------------------------------

        private static void DrawLedgerTab()
        {
            // Shows daily treasury rates in one block, then lifetime per-good totals in a table.
            if (!Rt.EconomyLive)
            {
                GUILayout.Label("Start or load a game to see the ledger.", _stExplain);
                return;
            }

            GUILayout.Label("Lifetime totals for this run, plus the current daily gold balance.", _stExplain);

            GUILayout.BeginVertical(_stRow);
            GUILayout.Label("TREASURY, PER DAY", _stSub);
            Money("Tax collected", Econ.TaxPerDay, true);
            Money("Trade balance", Econ.TradeIncomePerDay, true);
            // Costs are negated so they read as negative red figures beside the incomes.
            Money("Building upkeep", -Econ.BuildingUpkeepPerDay, true);
            Money("Military upkeep", -Econ.MilitaryUpkeepPerDay, true);
            Money("Wages", -Econ.WagesPerDay, true);
            Money("Debt interest", -Econ.InterestPerDay, true);
            Rule();
            Money("NET", Econ.NetGoldPerDay, true);
            // Turns amber once under 99.9% of payroll is paid. The 0.999 threshold keeps a fully
            // paid payroll with float rounding from flagging. For example, 0.85 shows "85%" in
            // amber.
            GUILayout.Label("Wages paid: " + (Econ.WagesPaidFraction * 100f).ToString("F0") + "% of payroll",
                Econ.WagesPaidFraction >= 0.999f ? _stExplain : _stWarn);
            GUILayout.EndVertical();

            GUILayout.Space(6);
            GUILayout.BeginHorizontal(_stRowAlt);
            GUILayout.Label("GOOD", _stSub, GUILayout.Width(110));
            GUILayout.Label("PRODUCED", _stSub, GUILayout.Width(84));
            GUILayout.Label("CONSUMED", _stSub, GUILayout.Width(84));
            GUILayout.Label("BOUGHT", _stSub, GUILayout.Width(74));
            GUILayout.Label("SOLD", _stSub, GUILayout.Width(74));
            GUILayout.Label("SPOILED", _stSub, GUILayout.Width(74));
            GUILayout.Label("OVERFLOW", _stSub, GUILayout.Width(84));
            GUILayout.Label("TRADE NET", _stSub, GUILayout.Width(90));
            GUILayout.EndHorizontal();

            for (int i = 0; i < Rt.Commodities.Length; i++)
            {
                Commodity c = Econ.Get(Rt.Commodities[i]);
                if (c == null) continue;
                GUILayout.BeginHorizontal(i % 2 == 0 ? _stRow : _stRowAlt);
                GUILayout.Label(c.Name, _stLabel, GUILayout.Width(110));
                GUILayout.Label(c.TotalProduced.ToString(), _stMono, GUILayout.Width(84));
                GUILayout.Label(c.TotalConsumed.ToString(), _stMono, GUILayout.Width(84));
                GUILayout.Label(c.TotalBought.ToString(), _stMono, GUILayout.Width(74));
                GUILayout.Label(c.TotalSold.ToString(), _stMono, GUILayout.Width(74));
                GUILayout.Label(c.TotalSpoiled.ToString(), c.TotalSpoiled > 0 ? _stWarn : _stMono, GUILayout.Width(74));
                GUILayout.Label(c.TotalOverflowed.ToString(), c.TotalOverflowed > 0 ? _stBad : _stMono, GUILayout.Width(84));
                GUILayout.Label(c.TotalTradeGold.ToString("F0"), c.TotalTradeGold >= 0 ? _stGood : _stBad, GUILayout.Width(90));
                GUILayout.EndHorizontal();
            }
        }

        /// <summary>
        /// Draws a signed, coloured money line. perDay chooses between the "g/day" and "g"
        /// suffixes.
        /// </summary>
        private static void Money(string label, float v, bool perDay)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, _stLabel, GUILayout.Width(180));
            GUILayout.Label((v >= 0f ? "+" : string.Empty) + v.ToString("F1") + (perDay ? " g/day" : " g"),
                v >= 0f ? _stGood : _stBad, GUILayout.Width(120));
            GUILayout.EndHorizontal();
        }

        // ------------------------------------------------------------------
        // Events tab — the feed, plus buttons to fire a named event on
        // demand, to see what an event does before riding it out.
        // ------------------------------------------------------------------

        private static void DrawEventsTab()
        {
            // Unlike the other live views, this tab does not check whether an economy is running,
            // so the fire buttons are drawn whether or not a game is live.
            GUILayout.Label("Everything the economy has done this run, newest last. The buttons below fire an " +
                "event immediately, which is useful for seeing what each one actually does before you " +
                "leave it to chance.", _stExplain);

            GUILayout.BeginVertical(_stRow);
            GUILayout.Label("FIRE AN EVENT NOW", _stSub);

            // Lays the event buttons out five per row by closing and reopening the horizontal
            // group after every fifth. For example, 12 rules give rows of 5, 5 and 2. The final
            // EndHorizontal closes the last row, even if it is empty.
            int perRow = 0;
            GUILayout.BeginHorizontal();
            for (int i = 0; i < Events.Rules.Count; i++)
            {
                // Fires the event by its rule's own name, so the button and the lookup always use
                // the same string.
                if (GUILayout.Button(Events.Rules[i].Name, _stBtn, GUILayout.Width(150)))
                    Events.FireByName(Events.Rules[i].Name);
                perRow++;
                if (perRow >= 5) { perRow = 0; GUILayout.EndHorizontal(); GUILayout.BeginHorizontal(); }
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.Space(5);

            // The feed scrolls on its own, inside the outer settings scroll view, with a minimum
            // height so a long feed does not stretch the tab.
            _scrollFeed = GUILayout.BeginScrollView(_scrollFeed, GUILayout.MinHeight(220));
            if (Econ.Feed.Count == 0)
            {
                GUILayout.Label("Nothing has happened yet.", _stExplain);
            }
            else
            {
                for (int i = 0; i < Econ.Feed.Count; i++)
                {
                    EconEvent e = Econ.Feed[i];
                    // Negative severity is red, positive is green, and zero is neutral.
                    GUIStyle tone = e.Severity < 0 ? _stBad : (e.Severity > 0 ? _stGood : _stMono);
                    GUILayout.BeginHorizontal(i % 2 == 0 ? _stRow : _stRowAlt);
                    GUILayout.Label(FormatClock(e.Time), _stSub, GUILayout.Width(74));
                    // Labels do not wrap long inside a row full of fixed-width
                    // neighbours unless the style enables it, so use a copy.
                    GUIStyle wrap = new GUIStyle(tone);
                    wrap.alignment = TextAnchor.MiddleLeft;
                    wrap.wordWrap = true;
                    GUILayout.Label(e.Text, wrap);
                    GUILayout.EndHorizontal();
                }
            }
            GUILayout.EndScrollView();
        }

        /// <summary>
        /// Formats seconds as minutes and seconds. Negatives clamp to zero, so 125.7 gives "02:05"
        /// and -3 gives "00:00". Minutes do not wrap at an hour, so 3700 gives "61:40".
        /// </summary>
        private static string FormatClock(float seconds)
        {
            int s = Mathf.Max(0, Mathf.FloorToInt(seconds));
            return (s / 60).ToString("00") + ":" + (s % 60).ToString("00");
        }

        // ------------------------------------------------------------------
        // Footer
        // ------------------------------------------------------------------

        private static void DrawFooter()
        {
            // The footer buttons act on the config as a whole, except Reset this section, which
            // acts on the active section.
            GUILayout.BeginHorizontal();

            if (GUILayout.Button("Save to config file", _stBtn, GUILayout.Width(150))) Cfg.Save();
            if (GUILayout.Button("Reload from file", _stBtn, GUILayout.Width(140))) Cfg.Reload();

            // The section reset is enabled only for a real config section. It is disabled for
            // live-view tabs, which start with '▸', and for an empty name. During a search it
            // still targets the last selected section.
            bool canSection = _activeSection.Length > 0 && _activeSection[0] != '▸';
            GUI.enabled = canSection;
            if (GUILayout.Button("Reset this section", _stBtn, GUILayout.Width(150))) Cfg.ResetSectionToDefault(_activeSection);
            GUI.enabled = true;
            // Drawn with the red warning style because it resets every setting.
            if (GUILayout.Button("Reset EVERYTHING", _stBtnWarn, GUILayout.Width(150))) Cfg.ResetAllToDefault();

            GUILayout.FlexibleSpace();

            // Runs the Engine restart directly from the GUI pass.
            if (GUILayout.Button("Restart coroutines", _stBtn, GUILayout.Width(150))) Engine.Restart();
            // The label shows the current toggle key. Closing here also drops a pending rebind and
            // saves, matching a close through the key in Tick.
            if (GUILayout.Button("Close  [" + C.GuiKey.Value + "]", _stBtn, GUILayout.Width(120)))
            {
                Open = false;
                _rebinding = null;
                Cfg.Save();
            }

            GUILayout.EndHorizontal();
        }
    }
}
