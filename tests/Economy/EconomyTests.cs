using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Ungodly Living Economy, through the plug-in as the example host starts it. Each host
/// run is made once and read by the tests of the jobs it shows.</summary>
public class EconomyTests
{
    const string Src = "[Info:Ungodly Living Economy] ";
    const string CfgFile = "com.jalvarix.ungodlylivingeconomy.cfg";
    static readonly string[] EventNames = { "Famine", "Bumper Harvest", "Merchant Convoy", "Price Shock", "Festival", "Mine Collapse", "Refugees", "Bandit Toll", "Royal Commission" };

    /// <summary>The economy's settings, the first wave at 20 s.</summary>
    static string Run(string cfg, params string[] args) { return HostRun.Run(new[] { CfgFile, cfg, "com.jalvarix.torrenex.cfg", HostRun.FirstWaveAt20s }, args); }

    /// <summary>Two minutes of a town, with a wave; the window opens at the end on Market, Ledger
    /// and the Event Feed, where every event is fired. Gives the log and the save it left.</summary>
    static readonly Lazy<(string log, string sav, string econ)> Day = new Lazy<(string, string, string)>(() =>
    {
        var args = new[] { "--gui", "6000", "--press", "F8@7000", "--click", "▸ Market@7001", "--gui", "7002",
            "--click", "▸ Ledger@7003", "--gui", "7004", "--click", "▸ Event Feed@7005", "--gui", "7016" }.ToList();
        for (int i = 0; i < EventNames.Length; i++) args.AddRange(new[] { "--click", EventNames[i] + "@" + (7006 + i) });
        string log = Run("[01 - General]\nLogLevel = Verbose\n[03 - Prices]\nPriceSmoothingHalfLife = 0\n"
            + "[04 - Supply and Demand]\nTargetStock_grain = 20\n[10 - Trade and Caravans]\nCaravanIntervalSeconds = 40\n"
            + "[11 - Economic Events]\nEventChancePerCheck = 0\n[12 - Siege Economy]\nWarLevyPerWave = 40\n"
            + "PostSiegeRepairWood = 10\nPostSiegeRepairStone = 5\n[14 - Interface]\nHudOverlay = true\n"
            + "[15 - Diagnostics]\nDiagnosticsOverlay = true\n", args.ToArray());
        return (log, File.ReadAllText(Path.Combine(HostRun.LastDir, "slot1.sav")), File.ReadAllText(Path.Combine(HostRun.LastDir, "slot1.economy")));
    });

    /// <summary>Fixed prices, a fast treasury with a low cap, manual trade before and during the wave.</summary>
    static readonly Lazy<string> Trading = new Lazy<string>(() => Run(
        "[03 - Prices]\nPriceModel = Fixed\n[08 - Taxation and Treasury]\nTaxRate = 3\nGoldAccrualMultiplier = 20\nGoldCeiling = 1000\n"
        + "[11 - Economic Events]\nEventChancePerCheck = 0\n[14 - Interface]\nPauseWhenOpen = false\n",
        "--frames", "1600", "--press", "F8@300", "--click", "▸ Trade@301", "--click", "Sell 10  (+16g)@302",
        "--click", "Buy 10  (-24g)@303", "--click", "10 - Trade and Caravans@310", "--set", "Manual Trading=0@311",
        "--click", "▸ Trade@312", "--gui", "313", "--click", "10 - Trade and Caravans@320", "--set", "Manual Trading=1@321",
        "--click", "▸ Market@1100", "--gui", "1101", "--click", "▸ Trade@1102", "--click", "Sell 10  (+16g)@1500", "--gui", "1501",
        "--click", "▸ Event Feed@1502", "--click", "Refugees@1503", "--gui", "1504"));

    /// <summary>Hunger, dear wages, a short day and small stores.</summary>
    static readonly Lazy<string> Hard = new Lazy<string>(() => Run(
        "[01 - General]\nLogLevel = Verbose\n[02 - Simulation Timing]\nDayLengthSeconds = 20\n[06 - Population and Needs]\n"
        + "FoodPerPopPerDay = 10\nSatisfactionHalfLife = 5\n[07 - Wages and Labour]\nWagePerWorkerPerDay = 50\n"
        + "[09 - Storage and Spoilage]\nBaseCapacity = 40\nCapacityPerStorehouse = 0\nCapacityPerKeep = 0\n"
        + "[10 - Trade and Caravans]\nPolicy_food = Ignore\n[11 - Economic Events]\nEventChancePerCheck = 0\n",
        "--press", "F8@7000", "--click", "▸ Ledger@7001", "--gui", "7002", "--click", "▸ Market@7003", "--gui", "7004"));

    /// <summary>Slow work at four times the yield, prices by stock alone, and the hotkey TorreNex uses (a clash the audit checks for).</summary>
    static readonly Lazy<string> Slow = new Lazy<string>(() => Run(
        "[03 - Prices]\nPriceModel = StockRatio\nPriceSmoothingHalfLife = 0\n[05 - Production]\nGlobalSpeedMultiplier = 0.1\n"
        + "GlobalYieldMultiplier = 4\nEfficiencyAffectsYield = false\nEfficiencyAffectsSpeed = false\nDiminishingReturns = false\n"
        + "UpgradedBuildingBonusEnabled = false\n[10 - Trade and Caravans]\nPolicy_wood = Ignore\nPolicy_stone = Ignore\n"
        + "[11 - Economic Events]\nEventChancePerCheck = 0\n[14 - Interface]\nToggleKey = F7\n",
        "--press", "F7@7000", "--click", "▸ Ledger@7001", "--gui", "7002", "--click", "▸ Market@7003", "--gui", "7004"));

    /// <summary>The settings window: search, each kind of control, resets, save and reload, rebind
    /// (and one left for another tab, after which the key still closes the window).</summary>
    static readonly Lazy<string> Settings = new Lazy<string>(() => HostRun.Run("--frames", "200", "--press", "F8@60", "--gui", "61",
        "--set", "Search=spoil@70", "--gui", "71", "--click", "Clear@72", "--click", "02 - Simulation Timing@74", "--gui", "76", "--click", "03 - Prices@80", "--click", "▶@82",
        "--set", "Price Smoothing=20@84", "--gui", "85", "--click", "Reset@86", "--gui", "87", "--click", "Reset this section@88",
        "--gui", "89", "--click", "01 - General@90", "--set", "Living Prices=0@92", "--gui", "93",
        "--click", "09 - Storage and Spoilage@94", "--set", "Base Capacity=999999@96", "--gui", "97",
        "--click", "Save to config file@98", "--set", "Base Capacity=400@100", "--click", "Reload from file@102", "--gui", "103",
        "--click", "14 - Interface@104", "--click", "Rebind@106", "--press", "F9@108", "--gui", "109",
        "--click", "Reset EVERYTHING@110", "--gui", "111", "--click", "Restart coroutines@112", "--click", "Close  [F8]@114", "--gui", "115",
        "--press", "F8@120", "--click", "14 - Interface@122", "--click", "Rebind@124", "--click", "▸ Market@126", "--press", "F8@128", "--gui", "129"));

    /// <summary>The world started with --load from the game the Day run saved, beside its economy
    /// file, in which a hand edit has left the satisfaction malformed.</summary>
    static readonly Lazy<string> Loaded = new Lazy<string>(() => HostRun.Run(new[] { "../../slot1.sav", Day.Value.sav, "../../slot1.economy",
        System.Text.RegularExpressions.Regex.Replace(Day.Value.econ, @"\nSatisfaction=[^\n]*", "\nSatisfaction=0,84") },
        "--load", "--frames", "600", "--press", "F8@60", "--click", "▸ Market@61", "--gui", "62"));

    static string Gui(string log, int frame) { return HostRun.Gui(log, frame); }

    /// <summary>The n texts shown after a good's name, below a table header.</summary>
    static string[] Row(string gui, string header, string good, int n)
    {
        var lines = gui.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
        int i = lines.IndexOf(good, lines.IndexOf(header));
        Assert.True(i > 0, good + " not shown below " + header);
        return lines.GetRange(i + 1, n).ToArray();
    }

    static float F(string s) { return float.Parse(s.TrimStart('+'), CultureInfo.InvariantCulture); }

    /// <summary>The treasury the window's header shows.</summary>
    static float Gold(string gui) { return F(gui.Split("Gold ")[1].Split('\n')[0]); }

    [Fact]
    public void AwakeStartsTheEngineAttachesTheSpeedTranspilerAndAudits()
    {
        string log = Day.Value.log;
        Assert.Contains(Src + "Economy engine started: 8 coroutines on segment ManualTimeframe.", log);
        Assert.Contains(Src + "Production speed transpiler attached to 23/23 methods", log);
        Assert.Contains("UNGODLY LIVING ECONOMY — SELF AUDIT", log);
        Assert.Contains("[targets] 8/8 required methods resolved.", log);
        Assert.Contains("[engine] running, 8 coroutine handle(s), segment ManualTimeframe.", log);
        Assert.Contains(Src + "Economy initialised for a new game.", log);
    }

    [Fact]
    public void SettingsWindowOnF8()
    {
        string log = Settings.Value;
        string open = Gui(log, 61);
        foreach (var t in new[] { "== Ungodly Living Economy  v1.1.1   —   JalvaRix (MelvaTec) ==", "MOD ON", "[01 - General]", "[16 - Cross-Mod Link]", "[Close  [F8]]" })
            Assert.Contains(t, open);
        Assert.Contains("Mood 70%", open);
        // The search finds "spoil" in labels across sections, each match under its section.
        Assert.Contains("<field: spoil>\n[Clear]\n01 - General\nStorage and Spoilage\n", Gui(log, 71).Replace("\r", ""));
        Assert.Contains("Food Spoilage", Gui(log, 71));
        // A float shown rounded (0.142857 as 0.143) is not written back by being looked at.
        Assert.Contains("<field: 0.143>", Gui(log, 76));
        Assert.Contains("All settings at default", Gui(log, 76));
        // Enum and float controls, then one row's Reset, then the section's.
        Assert.Contains("Fixed", Row(Gui(log, 85), "Search", "Price Model", 3));
        Assert.Contains("<field: 20.0>", Gui(log, 85));
        Assert.Contains("StockAndFlow", Row(Gui(log, 87), "Search", "Price Model", 3));
        Assert.Contains("<field: 20.0>", Gui(log, 87));
        Assert.Contains("<field: 8.0>", Gui(log, 89));
        Assert.Contains("All settings at default", Gui(log, 89));
        Assert.Contains("[ ]  Disabled", Gui(log, 93));
        // An int typed far past its range is clamped; Save keeps it, Reload brings it back.
        Assert.Contains("<field: 100000>", Gui(log, 97));
        Assert.Contains("<field: 100000>", Gui(log, 103));
        Assert.Contains("[Close  [F9]]", Gui(log, 109));
        Assert.Contains("All settings at default", Gui(log, 111));
        Assert.Contains("[Close  [F8]]", Gui(log, 111));
        Assert.Contains(Src + "Economy engine stopped (8 coroutine(s) killed).\n" + Src + "Economy engine started: 8 coroutines", log.Replace("\r", ""));
        // The restart carries the open world's economy on; it is not begun again.
        Assert.Equal(2, log.Split(Src + "Economy initialised for a new game.").Length);
        Assert.DoesNotContain("Ungodly Living Economy  v1.1.1", Gui(log, 115));
        Assert.DoesNotContain("Ungodly Living Economy  v1.1.1", Gui(log, 129));
    }

    [Fact]
    public void MarketTabShowsStockTargetCapacityAndPrice()
    {
        string gui = Gui(Day.Value.log, 7002);
        Assert.Contains("Live market.", gui);
        // No flour at all: the price sits at its ceiling, three times base. Capacity is base 250
        // + 200 for the storehouse + 300 for the keep.
        Assert.Equal(new[] { "0", "80", "750", "9.00", "3.00", "+0.0", "SHORT" }, Row(gui, "STATE", "Flour", 7));
        Assert.Contains("Stockpile value", gui);
        Assert.Contains("Next caravan in", gui);
    }

    [Fact]
    public void TradeTabSellsAndBuysOnlyWhileAllowedAndRoadsOpen()
    {
        string log = Trading.Value;
        Assert.Contains("[ECON] Sold 10 Wood for 16g.", log);
        Assert.Contains("[ECON] Bought 10 Wood for 24g.", log);
        Assert.Contains("Manual trading is switched off in section 10", Gui(log, 313));
        Assert.Contains("The roads are closed while an attack is in progress.", Gui(log, 1501));
        Assert.Single(log.Split("[ECON] Sold 10 Wood").Skip(1));
    }

    [Fact]
    public void LedgerTabShowsTreasuryAndGoods()
    {
        string gui = Gui(Day.Value.log, 7004);
        Assert.Contains("TREASURY, PER DAY", gui);
        // Seven production buildings at 1 gold; wages of 1.2 for each of 7 workers and 0.2 for
        // the tavern's resident.
        Assert.Equal("-7.0 g/day", Row(gui, "TREASURY, PER DAY", "Building upkeep", 1)[0]);
        Assert.Equal("-8.6 g/day", Row(gui, "TREASURY, PER DAY", "Wages", 1)[0]);
        Assert.Contains("Wages paid: 100% of payroll", gui);
        Assert.True(F(Row(gui, "OVERFLOW", "Wood", 1)[0]) > 0);
    }

    [Fact]
    public void EventFeedFiresAnEventNowAndListsTheFeed()
    {
        string gui = Gui(Day.Value.log, 7016);
        Assert.Contains("FIRE AN EVENT NOW", gui);
        Assert.Contains("[Royal Commission]", gui);
        Assert.Contains("Blight has spoiled much of the stored food. Prices are climbing.", gui);
        Assert.Contains("Wave 1 repelled. The dead yielded 25 gold in plunder.", gui);
    }

    [Fact]
    public void HudAndDiagnosticsOverlays()
    {
        string gui = Gui(Day.Value.log, 6000);
        foreach (var t in new[] { "ECONOMY", "ULE DIAGNOSTICS", "8 loop(s) running", "23/23 methods, 23 site(s)", "ManualTimeframe", "4 housing, 7 prod, 1 store" })
            Assert.Contains(t, gui);
    }

    [Fact]
    public void PricesFollowStockAndFlowByEachModel()
    {
        // Fixed: every price is its base.
        string fixedGui = Gui(Trading.Value, 1101);
        foreach (var good in new[] { "Wood", "Stone", "Food", "Grain", "Ale", "Weapons", "Heavy Armour" })
        {
            var r = Row(fixedGui, "STATE", good, 5);
            Assert.Equal(r[4], r[3]);
        }
        // StockRatio and StockAndFlow, unsmoothed: base x (target/stock)^strength, the latter also
        // x exp(-flow/target x 0.4), between 0.35 and 3 times base. Stock may have moved a little
        // since the last price tick.
        CheckPrices(Gui(Slow.Value, 7004), false);
        CheckPrices(Gui(Day.Value.log, 7002), true);
    }

    static void CheckPrices(string gui, bool flow)
    {
        foreach (var good in new[] { "Wood", "Stone", "Iron", "Food", "Grain", "Ale", "Weapons", "Flour" })
        {
            var r = Row(gui, "STATE", good, 6);
            float stock = F(r[0]), target = F(r[1]), price = F(r[3]), b = F(r[4]);
            float ratio = Math.Clamp(stock / target, 0.05f, 20f);
            float p = b * (float)Math.Pow(1 / ratio, ratio < 1 ? 1 : 0.5);
            if (flow) p *= (float)Math.Exp(-Math.Clamp(F(r[5]) / target, -2, 2) * 0.4);
            p = Math.Clamp(p, 0.35f * b, 3f * b);
            Assert.True(Math.Abs(price - p) <= 0.12f * p, good + ": price " + price + ", expected about " + p);
        }
    }

    [Fact]
    public void PopulationScanAndHouseUpgrades()
    {
        string log = Day.Value.log;
        string gui = Gui(log, 7002);
        // Four houses of at least 4 each, full after the first scans; seven living workers.
        Assert.True(int.Parse(System.Text.RegularExpressions.Regex.Match(gui, @"Pop (\d+)").Groups[1].Value) >= 16);
        Assert.Contains("Workers 7", gui);
        Assert.Contains("[ECON] A household prospered and expanded its home.", log);
        Assert.Matches("house=[12]", Day.Value.sav);
    }

    [Fact]
    public void HungerUnrestWagesAndDebt()
    {
        string log = Hard.Value;
        string ledger = Gui(log, 7002);
        Assert.Contains("STARVING", ledger);
        int mood = int.Parse(ledger.Split("Mood ")[1].Split('%')[0]);
        int eff = int.Parse(ledger.Split("Eff ")[1].Split('%')[0]);
        Assert.True(mood < 35 && eff < 50, "mood " + mood + ", efficiency " + eff);
        Assert.True(F(Row(ledger, "OVERFLOW", "Food", 2)[1]) > 0, "no food eaten");
        Assert.True(F(Row(ledger, "TREASURY, PER DAY", "Debt interest", 1)[0].Split(' ')[0]) < 0);
        Assert.DoesNotContain("Wages paid: 100%", ledger);
        Assert.Contains("Gold -500", ledger);
    }

    [Fact]
    public void StorageCapacityOverflowAndSpoilage()
    {
        string log = Hard.Value;
        Assert.Equal("40", Row(Gui(log, 7004), "STATE", "Food", 3)[2]);
        Assert.True(F(Row(Gui(log, 7002), "OVERFLOW", "Food", 6)[5]) > 0);
        Assert.True(F(Row(Gui(Day.Value.log, 7004), "OVERFLOW", "Food", 5)[4]) > 0);
        Assert.Contains(Src + "Spoilage claimed goods in", log);
    }

    [Fact]
    public void CaravansSellSurplusAndBuyDeficitByPolicy()
    {
        string log = Day.Value.log;
        // Grain over its target of 20 (SellSurplus) goes out; wood under 150 (BuyAndSell) comes in.
        Assert.Contains(Src + "A merchant caravan bought ", log);
        Assert.Matches(@"A merchant caravan bought \d+ Grain", log);
        Assert.Matches(@"A merchant caravan sold us \d+ Wood", log);
        Assert.DoesNotMatch(@"sold us \d+ Grain", log);
        Assert.Contains("[ECON] A merchant caravan traded: sold ", log);
        // A convoy that only buys from us pays the sale and a 25% tariff on it into the treasury.
        log = Run("[04 - Supply and Demand]\nTargetStock_wood = 10\n[10 - Trade and Caravans]\nTariffPercent = 25\n"
            + string.Concat(new[] { "stone", "iron", "food", "ale", "weapons", "lightArmour", "heavyArmour" }.Select(g => "Policy_" + g + " = Ignore\n"))
            + "[11 - Economic Events]\nEventChancePerCheck = 0\n",
            "--frames", "700", "--press", "F8@500", "--click", "▸ Event Feed@501", "--gui", "599", "--click", "Merchant Convoy@600", "--gui", "601");
        float sale = F(log.Split("The convoy traded: sold ")[1].Split(", bought 0 (")[1].Split('g')[0]);
        float gold = Gold(Gui(log, 601)) - Gold(Gui(log, 599));
        Assert.True(sale > 0 && Math.Abs(gold - 1.25f * sale) <= 2f, "sold for " + sale + ", gold rose " + gold);
    }

    [Fact]
    public void TheNineEventsFire()
    {
        string log = Day.Value.log;
        foreach (var t in new[] { "Blight has spoiled", "An exceptional harvest", "A large merchant convoy", "Word from distant markets",
            "The town holds a feast", "A shaft has collapsed", "Refugees from the countryside", "Brigands on the trade road", "A royal commission" })
            Assert.Contains(t, log);
        Assert.Contains("[Game] Message: Blight has spoiled", log);
    }

    [Fact]
    public void SiegeLevyPlunderAndRepairs()
    {
        string log = Day.Value.log;
        Assert.Contains("[EVENT] Mobilising for wave 1 cost 40 gold.", log);
        Assert.Contains("[ECON] Wave 1 repelled. The dead yielded 25 gold in plunder.", log);
        Assert.Contains("[ECON] Repairs consumed 10 wood and 5 stone.", log);
    }

    [Fact]
    public void TaxesUpkeepAndGoldAccrual()
    {
        string ledger = Gui(Day.Value.log, 7004);
        Assert.True(F(Row(ledger, "TREASURY, PER DAY", "Tax collected", 1)[0].Split(' ')[0]) > 0);
        Assert.StartsWith("-", Row(ledger, "TREASURY, PER DAY", "Military upkeep", 1)[0]);
        // Accrual at 20 times the game's, up to the treasury's own cap of 1000, which the
        // refugees' 90 gold during the wave, when nothing accrues, does not pass.
        Assert.Contains("Gold 1000", Gui(Trading.Value, 1101));
        Assert.Contains("Gold 1000", Gui(Trading.Value, 1504));
        Assert.Contains("Refugees from the countryside", Gui(Trading.Value, 1504));
        // With a Debt Limit of -3000 wages and upkeep take the treasury below the stock -500 and on down.
        string debt = Run("[02 - Simulation Timing]\nDayLengthSeconds = 20\n[07 - Wages and Labour]\nWagePerWorkerPerDay = 50\n"
            + "[08 - Taxation and Treasury]\nGoldFloor = -3000\nBuildingUpkeepMultiplier = 10\n[11 - Economic Events]\nEventChancePerCheck = 0\n"
            + "[14 - Interface]\nPauseWhenOpen = false\n", "--frames", "3600", "--press", "F8@10", "--gui", "3000", "--gui", "3599");
        float before = Gold(Gui(debt, 3000)), after = Gold(Gui(debt, 3599));
        Assert.True(before < -500 && after < before, "gold " + before + ", then " + after);
    }

    [Fact]
    public void DeliveriesYieldFourfoldAndWorkSlowsTenfold()
    {
        string slow = Gui(Slow.Value, 7002), day = Gui(Day.Value.log, 7004);
        foreach (var good in new[] { "Wood", "Stone", "Food", "Ale" })
        {
            // Produced counts what caravans brought in too.
            var r = Row(slow, "OVERFLOW", good, 3);
            int produced = int.Parse(r[0]) - int.Parse(r[2]);
            Assert.True(produced > 0 && produced % 4 == 0, good + " produced " + produced);
        }
        Assert.Equal("0", Row(slow, "OVERFLOW", "Weapons", 1)[0]);
        Assert.True(int.Parse(Row(day, "OVERFLOW", "Weapons", 1)[0]) >= 10);
    }

    [Fact]
    public void EconomyKeptWithTheSaveAndLoaded()
    {
        string log = Loaded.Value;
        Assert.Contains(Src + "Economy state saved to slot1.economy.", Day.Value.log);
        Assert.Contains("[Game] Loaded slot 1.", log);
        Assert.Matches(@"Economy state restored from slot1\.economy \(\d+ values\)\.", log);
        Assert.Contains(Src + "Economy resumed from save.", log);
        // The saved wood price comes back instead of the base price; the malformed mood stays at a
        // new game's 70%.
        float wood = F(Day.Value.econ.Split("wood.Price=")[1].Split('\n')[0]);
        string gui = Gui(log, 62);
        Assert.Contains("Mood 70%", gui);
        Assert.Equal(wood.ToString("F2"), Row(gui, "STATE", "Wood", 4)[3]);
        // A save without its economy file leaves a new game's economy.
        log = HostRun.Run(new[] { "../../slot1.sav", Day.Value.sav }, "--load", "--frames", "120");
        Assert.Contains(Src + "No saved economy for this save; prices start from base.", log);
    }

    [Fact]
    public void HotkeyClashWithTorreNexIsReported()
    {
        Assert.Contains("Your configuration hotkey is F7, which TorreNex also uses by default.", Slow.Value);
    }
}
