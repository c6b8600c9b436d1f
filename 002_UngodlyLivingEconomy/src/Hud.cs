/*
 * Draws two immediate-mode GUI panels in the same screen corner: an economy table of commodity
 * stock, price and flow, and a diagnostics readout. Corner turns a panel size into a rect for the
 * corner in C.HudCorner.Value. When C.HudOverlay.Value is set, DrawDiagnostics moves its rect past
 * the economy board so the two stack. Both draw methods use GUILayout, which Unity only honours
 * inside an OnGUI pass, and they read Econ and Rt state fresh on every call.
 */
using UnityEngine;

namespace UngodlyLivingEconomy
{
    public static class Hud
    {
        private const float Pad = 10f;

        /// <summary>
        /// The panel stays a Pad margin in from both edges of the chosen corner, and the default
        /// branch gives top-left. Example: a 348 by 139 panel at TopRight on a 1920-wide screen
        /// lands at x = 1920 - 348 - 10 = 1562, y = 10.
        /// </summary>
        private static Rect Corner(float w, float h)
        {
            float x, y;
            switch (C.HudCorner.Value)
            {
                case OverlayCorner.TopRight:
                    x = Screen.width - w - Pad; y = Pad; break;
                case OverlayCorner.BottomLeft:
                    x = Pad; y = Screen.height - h - Pad; break;
                case OverlayCorner.BottomRight:
                    x = Screen.width - w - Pad; y = Screen.height - h - Pad; break;
                default:
                    x = Pad; y = Pad; break;
            }
            return new Rect(x, y, w, h);
        }

        public static void DrawEconomy(GUIStyle box, GUIStyle mono, GUIStyle good,
                                       GUIStyle bad, GUIStyle warn, GUIStyle sub,
                                       Texture2D bar, Texture2D barBg)
        {
            // Until Rt.EconomyLive is true, no area is opened and nothing is drawn.
            if (!Rt.EconomyLive) return;

            int rows = Mathf.Clamp(C.HudRows.Value, 1, Rt.Commodities.Length);
            // The width is 130 for name and stock, plus 62 and 66 for the optional price and flow
            // columns, plus 90 for the bar, so both columns on gives 348. The height is 54 for the
            // two header rows plus 17 per row, which is 139 for five rows.
            float w = 130f + (C.HudShowPrices.Value ? 62f : 0f) +
                      (C.HudShowFlows.Value ? 66f : 0f) + 90f;
            float h = 54f + rows * 17f;
            Rect rect = Corner(w, h);

            GUILayout.BeginArea(rect, box);
            GUILayout.BeginHorizontal();
            GUILayout.Label("ECONOMY", sub, GUILayout.Width(70f));
            GUILayout.FlexibleSpace();
            // Unrest overrides the satisfaction level; otherwise a value above 0.7 reads as good
            // and anything up to 0.7 as a warning. The value is printed as a whole percent, so
            // 0.734 shows 73%.
            GUIStyle satStyle = Econ.InUnrest ? bad : (Econ.Satisfaction > 0.7f ? good : warn);
            GUILayout.Label("Pop " + Econ.Population, mono, GUILayout.Width(62f));
            GUILayout.Label((Econ.Satisfaction * 100f).ToString("F0") + "%", satStyle, GUILayout.Width(44f));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("GOOD", sub, GUILayout.Width(84f));
            GUILayout.Label("STOCK", sub, GUILayout.Width(46f));
            // The blank heading spans the 80-wide bar plus the 4-pixel gap after it, so the later
            // headings stay over their columns.
            GUILayout.Label("", sub, GUILayout.Width(84f));
            if (C.HudShowPrices.Value) GUILayout.Label("PRICE", sub, GUILayout.Width(56f));
            if (C.HudShowFlows.Value) GUILayout.Label("FLOW", sub, GUILayout.Width(60f));
            GUILayout.EndHorizontal();

            for (int i = 0; i < rows; i++)
            {
                Commodity c = Econ.Get(Rt.Commodities[i]);
                // A commodity that Econ.Get cannot resolve is skipped before its row opens, which
                // leaves that row's reserved height empty.
                if (c == null) continue;
                GUILayout.BeginHorizontal();
                GUILayout.Label(c.Name, mono, GUILayout.Width(84f));
                GUILayout.Label(c.Stock.ToString(),
                                c.IsShort ? bad : (c.IsSurplus ? warn : mono), GUILayout.Width(46f));
                // The bar rect is reserved on every event so that layout and repaint passes see
                // the same controls. Only the Repaint pass draws, and only when both textures
                // exist.
                Rect br = GUILayoutUtility.GetRect(80f, Pad, GUILayout.Width(80f));
                if (Event.current.type == EventType.Repaint && barBg != null && bar != null)
                {
                    GUI.DrawTexture(br, barBg);
                    // The fill is half the stock ratio, clamped to 0..1, so a ratio of 1 fills
                    // half the bar and a ratio of 2 or more fills all of it.
                    float rr = Mathf.Clamp01(c.StockRatio / 2f);
                    GUI.DrawTexture(new Rect(br.x, br.y, br.width * rr, br.height), bar);
                }
                GUILayout.Space(4f);
                if (C.HudShowPrices.Value)
                    GUILayout.Label(c.Price.ToString("F1"), mono, GUILayout.Width(56f));
                if (C.HudShowFlows.Value)
                {
                    float flow = c.NetFlowPerDay;
                    // Negative numbers already carry a minus sign, so only zero and positive flows
                    // get a plus, and zero is styled as good.
                    GUILayout.Label((flow >= 0f ? "+" : "") + flow.ToString("F0"),
                                    flow >= 0f ? good : bad, GUILayout.Width(60f));
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.EndArea();
        }

        public static void DrawDiagnostics(GUIStyle box, GUIStyle mono, GUIStyle sub)
        {
            float w = 330f, h = 216f;
            Rect r = Corner(w, h);
            // The shift is the economy board's height (54 + 17 per row) plus one Pad, so five rows
            // give 149. In a top corner this panel starts 10 pixels below the board, and in a
            // bottom corner it ends 10 pixels above it.
            if (C.HudOverlay.Value)
            {
                // Stack below the economy board in the same corner.
                float shift = 64f + Mathf.Clamp(C.HudRows.Value, 1, Rt.Commodities.Length) * 17f;
                bool bottom = C.HudCorner.Value == OverlayCorner.BottomLeft ||
                              C.HudCorner.Value == OverlayCorner.BottomRight;
                r.y += bottom ? -shift : shift;
            }

            int man, upd, slow, real;
            GameClock.GetCoroutineCounts(out man, out upd, out slow, out real);

            GUILayout.BeginArea(r, box);
            GUILayout.Label("ULE DIAGNOSTICS", sub);
            Line(mono, "Harmony patches", Verify.PatchedMethodCount + " method(s)");
            Line(mono, "Speed transpiler",
                 Production.PatchedMethods + "/23 methods, " +
                 Production.RewrittenSites + " site(s)");
            Line(mono, "Engine", Engine.Running ? Engine.ActiveLoops + " loop(s) running" : "STOPPED");
            Line(mono, "MEC segment", GameClock.WorkSegment.ToString());
            Line(mono, "MEC coroutines", "man " + man + "  upd " + upd + "  slow " + slow + "  real " + real);
            Line(mono, "Game clock", GameClock.Installed
                               ? GameClock.Now.ToString("F1") + "s" + (GameClock.Frozen ? "  (frozen)" : "")
                               : "NOT INSTALLED");
            Line(mono, "Ticks", "econ " + Econ.TicksEconomy + "  price " + Econ.TicksPrice + "  pop " + Econ.TicksPopulation);
            Line(mono, "  ", "store " + Econ.TicksStorage + "  trade " + Econ.TicksTrade + "  event " + Econ.TicksEvent);
            Line(mono, "Pop scan cost", Econ.LastPopulationScanMs.ToString("F2") + " ms/pass");
            Line(mono, "Buildings", Econ.HousingCount + " housing, " +
                                    Econ.ProductionBuildingCount + " prod, " + Econ.StorehouseCount + " store");
            Line(mono, "Settings", Cfg.All.Count + " across " + Cfg.Sections.Count + " sections");
            GUILayout.EndArea();
        }

        /// <summary>
        /// Each label uses a left-aligned copy of the mono style, so the caller's style is left
        /// unchanged. The label column has a fixed width of 118, so every value starts at the same
        /// x.
        /// </summary>
        private static void Line(GUIStyle mono, string label, string value)
        {
            GUILayout.BeginHorizontal();
            GUIStyle s = new GUIStyle(mono) { alignment = TextAnchor.MiddleLeft };
            GUILayout.Label(label, s, GUILayout.Width(118f));
            GUILayout.Label(value, s);
            GUILayout.EndHorizontal();
        }
    }
}
