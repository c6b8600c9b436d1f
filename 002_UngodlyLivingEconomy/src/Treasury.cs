using UnityEngine;
using MEC;

namespace UngodlyLivingEconomy
{
    /// <summary>
    /// Taxation, wages and upkeep.
    ///
    /// The game's own tax/upkeep breakdown is rebuilt around the tax the citizens pay, and the
    /// game's gold accrual is replaced so the treasury is credited by the same figure.
    /// </summary>
    public static class Treasury
    {
        /// <summary>
        /// Fractional payments accumulate between ticks and are only charged once they reach 0.01
        /// gold.
        /// </summary>
        private static float _wageCarry;
        private static float _interestCarry;

        public static void Reset()
        {
            _wageCarry = 0f;
            _interestCarry = 0f;
        }

        // ---------------------------------------------------------------
        // Tax revenue breakdown (feeds the UI, and matches the tick).
        // ---------------------------------------------------------------

        /// <summary>
        /// Rebuild the game's own figures around the tax the citizens actually pay.
        ///
        /// The income line is goldTax − upkeepB − upkeepM, so it follows whatever this sets.
        /// With taxation disabled the game's own breakdown is left intact and only mirrored.
        /// </summary>
        public static void AdjustTownStats(TownManager tm)
        {
            if (tm == null || tm.stats == null) return;

            // The game's values are mirrored so the Econ figures and the net line still follow the
            // game when taxation is off.
            if (!C.MasterEnable.Value || !C.EnableTaxation.Value)
            {
                Econ.TaxPerDay = tm.stats.goldTax;
                Econ.BuildingUpkeepPerDay = tm.stats.goldUpkeepBuilding;
                Econ.MilitaryUpkeepPerDay = tm.stats.goldUpkeepMilitary;
                RecomputeNet();
                return;
            }

            float tax = tm.stats.goldTax;

            // Plain rate: lets a generous player turn taxation down without touching anything else.
            tax *= C.TaxRate.Value;

            if (C.EnablePopulation.Value)
            {
                // Satisfaction lerps the factor 0.55 → 1.15; unrest reduces it further by severity.
                float popFactor = Mathf.Lerp(0.55f, 1.15f, Econ.Satisfaction);
                if (Econ.InUnrest)
                {
                    switch (C.Unrest.Value)
                    {
                        case UnrestSeverity.Cosmetic: break;
                        case UnrestSeverity.Mild:     popFactor *= 0.90f; break;
                        // Example: satisfaction 0.5 under Standard unrest gives 0.85 × 0.75 =
                        // 0.6375.
                        case UnrestSeverity.Standard: popFactor *= 0.75f; break;
                        case UnrestSeverity.Harsh:    popFactor *= 0.50f; break;
                    }
                }
                tax *= popFactor;
            }

            if (C.ProsperityBonusEnabled.Value)
            {
                float pi = Pricing.ProsperityIndex();
                // Example: an index of 0.5 with a maximum of 0.2 multiplies tax by 1.1.
                tax *= 1f + pi * C.ProsperityBonusMax.Value;
            }

            // Upkeep is scaled by its multipliers (0 = no upkeep).
            int upkeepB = Mathf.RoundToInt(tm.stats.goldUpkeepBuilding * C.BuildingUpkeepMultiplier.Value);
            int upkeepM = Mathf.RoundToInt(tm.stats.goldUpkeepMilitary * C.MilitaryUpkeepMultiplier.Value);

            // Rounding comes after every factor, so the stored tax and the income line use the
            // same integer.
            int taxi = Mathf.RoundToInt(tax);

            // The game's own formula — keep it as the single source so the line can never drift.
            tm.stats.goldTax = taxi;
            tm.stats.goldUpkeepBuilding = upkeepB;
            tm.stats.goldUpkeepMilitary = upkeepM;
            tm.stats.goldIncome = taxi - (upkeepB + upkeepM);

            Econ.TaxPerDay = taxi;
            Econ.BuildingUpkeepPerDay = upkeepB;
            Econ.MilitaryUpkeepPerDay = upkeepM;

            RecomputeNet();
        }

        /// <summary>
        /// Wages, interest and trade are added only here. They never reach the game's own
        /// goldIncome.
        /// </summary>
        private static void RecomputeNet()
        {
            // Tax less upkeep, wages and interest, plus the caravans' daily trade rate.
            Econ.NetGoldPerDay = Econ.TaxPerDay
                               - Econ.BuildingUpkeepPerDay
                               - Econ.MilitaryUpkeepPerDay
                               - Econ.WagesPerDay
                               - Econ.InterestPerDay
                               + Econ.TradeIncomePerDay;
        }

        /// <summary>
        /// Replace the game's accrual so the treasury is credited by the same formula the
        /// breakdown shows. Returns true when the accrual was handled here.
        /// </summary>
        public static bool GoldLogicReplacement(TownManager tm)
        {
            if (tm == null || tm.resources == null) return false;

            if (!C.MasterEnable.Value || !C.EnableTaxation.Value) return false;

            bool siege = Rt.AttackInProgress;
            if (siege)
            {
                // Returning true also stops the game's own accrual, so no tax gold arrives while
                // an attack lasts.
                if (!C.EnableSiegeEconomy.Value || !C.SiegeGoldFlows.Value) return true;   // skip gold during the attack
            }

            float mult = C.GoldAccrualMultiplier.Value;
            // Example: goldIncome 100, multiplier 1 and deltaTime 1 add 5 gold. A negative income
            // drains gold the same way.
            tm.resources.gold += (tm.stats.goldIncome * 0.05f * mult) * TimeManager.deltaTime;

            float floor = C.GoldFloor.Value;
            float ceil = C.GoldCeiling.Value;
            // The bounds are swapped so Clamp always receives them in order.
            if (floor > ceil) { float t = floor; floor = ceil; ceil = t; } // never let min exceed max
            // The clamp applies to the whole treasury, including gold gained elsewhere since the
            // last call.
            tm.resources.gold = Mathf.Clamp(tm.resources.gold, floor, ceil);

            return true;
        }

        // ---------------------------------------------------------------
        // Daily tick: wages and debt service.
        // ---------------------------------------------------------------

        public static void Tick(float seconds)
        {
            if (seconds <= 0f) return;
            // With the mod off, wages report as fully paid so no shortfall is shown.
            if (!C.MasterEnable.Value) { Econ.WagesPaidFraction = 1f; return; }

            float dayFraction = seconds / Econ.DaySeconds;

            // ---- wages: paid in gold, so a thin purse means an unpaid crew ----
            if (C.EnableWages.Value)
            {
                float payroll = Econ.WorkerCount * C.WagePerWorkerPerDay.Value
                              + Econ.ResidentCount * C.WagePerResidentPerDay.Value;
                // Example: 10 workers at 2 plus 20 residents at 0.5 gives a payroll of 30 a day.
                Econ.WagesPerDay = payroll;

                float due = payroll * dayFraction;
                _wageCarry += due;

                if (_wageCarry >= 0.01f)
                {
                    float floor = C.GoldFloor.Value;
                    float available = Rt.Gold - floor;
                    float pay = _wageCarry;

                    // Unpaid wages are dropped, not owed later. The carry is reset in every
                    // branch.
                    if (available <= 0f)
                    {
                        Econ.WagesPaidFraction = 0f;
                        _wageCarry = 0f;
                    }
                    else if (pay > available)
                    {
                        // Pays down exactly to the floor. Example: 5 owed with 2 available gives a
                        // paid fraction of 0.4.
                        Rt.AddGold(-available);
                        Econ.WagesPaidFraction = available / pay;
                        _wageCarry = 0f;
                    }
                    else
                    {
                        Rt.AddGold(-pay);
                        Econ.WagesPaidFraction = 1f;
                        _wageCarry = 0f;
                    }
                }
            }
            else
            {
                Econ.WagesPerDay = 0f;
                Econ.WagesPaidFraction = 1f;
            }

            // ---- debt interest: only when overdrawn ----
            if (C.EnableTaxation.Value && C.DebtInterestEnabled.Value && Rt.Gold < 0f)
            {
                float debt = -Rt.Gold;
                // Example: a balance of −200 at 5 % a day gives interest of 10 a day.
                float interest = debt * C.DebtInterestPerDay.Value * 0.01f;
                Econ.InterestPerDay = interest;

                _interestCarry += interest * dayFraction;
                if (_interestCarry >= 0.01f)
                {
                    Rt.AddGold(-_interestCarry);
                    _interestCarry = 0f;
                }
            }
            else
            {
                Econ.InterestPerDay = 0f;
                // Leaving debt discards any interest fraction still below 0.01.
                _interestCarry = 0f;
            }

            RecomputeNet();
            Econ.TicksEconomy++;
        }

        // ---------------------------------------------------------------
        // Siege events — let a fall matter.
        // ---------------------------------------------------------------

        public static void AwardWavePlunder(int wave)
        {
            if (!C.MasterEnable.Value || !C.EnableSiegeEconomy.Value) return;

            float plunder = C.VictoryPlunderGold.Value;
            if (plunder <= 0f) return;

            // Scales gently so surviving a long siege is worth more than a small one.
            float scaled = plunder * (1f + 0.15f * Mathf.Max(0, wave - 1));
            Rt.AddGold(scaled);
            Econ.Say("Wave " + wave + " repelled. The dead yielded " + Mathf.RoundToInt(scaled) + " gold in plunder.", 1);
        }

        public static void ChargeWarLevy(int wave)
        {
            if (!C.MasterEnable.Value || !C.EnableSiegeEconomy.Value) return;

            float cost = C.WarLevyPerWave.Value;
            if (cost <= 0f) return;

            // There is no floor check here, so the levy can take the treasury negative, where debt
            // interest then applies.
            Rt.AddGold(-cost);
            Econ.Say("Mobilising for wave " + wave + " cost " + Mathf.RoundToInt(cost) + " gold.", -1);
        }

        public static void PayRepairs()
        {
            if (!C.MasterEnable.Value || !C.EnableSiegeEconomy.Value) return;

            int wood = Mathf.RoundToInt(C.PostSiegeRepairWood.Value);
            int stone = Mathf.RoundToInt(C.PostSiegeRepairStone.Value);
            if (wood <= 0 && stone <= 0) return;

            // Only what is in stock is spent. The rest of the repair is not carried over.
            int spentWood = Mathf.Min(wood, Rt.Stock(ResourceType.wood));
            int spentStone = Mathf.Min(stone, Rt.Stock(ResourceType.stone));

            if (spentWood > 0) { Rt.AddStock(ResourceType.wood, -spentWood); Econ.NoteLoss(ResourceType.wood, spentWood); }
            if (spentStone > 0) { Rt.AddStock(ResourceType.stone, -spentStone); Econ.NoteLoss(ResourceType.stone, spentStone); }

            // The shortfall message also appears when nothing at all could be spent.
            if (spentWood < wood || spentStone < stone)
                Econ.Say("Repairs were only partly completed: the yards ran short.", -1);
            else if (spentWood > 0 || spentStone > 0)
                Econ.Say("Repairs consumed " + spentWood + " wood and " + spentStone + " stone.", 0);
        }
    }
}
