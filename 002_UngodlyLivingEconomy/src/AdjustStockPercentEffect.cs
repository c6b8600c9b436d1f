/*
 * Changes one resource's stock by a percentage of the current amount, with the same headroom and
 * stock limits and the same NoteGain and NoteLoss records as a fixed stock change.
 */
using UnityEngine;

namespace UngodlyLivingEconomy
{
    public sealed class AdjustStockPercentEffect : Effect
    {
        public ResourceType Resource;
        public float Percent;
        public bool ScaleWithMagnitude = true;

        public AdjustStockPercentEffect() { }

        public override void Apply()
        {
            float raw = Percent;
            if (ScaleWithMagnitude)
                raw *= C.EventMagnitude.Value;

            // The clamp means a single application removes at most 95% of the stock (before
            // rounding) and adds at most 500%.
            raw = Mathf.Clamp(raw, -0.95f, 5f);
            int have = Rt.Stock(Resource);
            // Empty stock gives nothing to take a percentage of.
            if (have <= 0 || raw == 0f) return;

            int delta = Mathf.RoundToInt(have * raw);
            // Every nonzero percent moves at least one unit: 3 units at -0.10 gives -0.3, which
            // rounds to 0 and is forced to -1.
            if (delta == 0) delta = raw < 0 ? -1 : 1;

            if (delta > 0)
            {
                int headroom = Storage.HeadroomFor(Resource);
                if (headroom < delta) delta = headroom;
                if (delta <= 0) return;
                Rt.AddStock(Resource, delta);
                Econ.NoteGain(Resource, delta);
            }
            else
            {
                int take = -delta;
                // Rounding can make a loss exceed the stock, so take is capped at have.
                if (take > have) take = have;
                Rt.AddStock(Resource, -take);
                Econ.NoteLoss(Resource, take);
            }
        }
    }
}
