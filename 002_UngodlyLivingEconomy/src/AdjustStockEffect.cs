/*
 * Adds or removes a whole count of one resource, limiting gains to storage headroom and losses to
 * the stock on hand, then records the actual amount with NoteGain or NoteLoss.
 */
using UnityEngine;

namespace UngodlyLivingEconomy
{
    public sealed class AdjustStockEffect : Effect
    {
        public ResourceType Resource;
        public int Amount;
        public bool ScaleWithMagnitude = true;

        public AdjustStockEffect() { }

        public override void Apply()
        {
            float raw = Amount;
            if (ScaleWithMagnitude)
                raw *= C.EventMagnitude.Value;
            // Small scaled amounts can round to nothing: Amount 3 at magnitude 0.1 gives 0.3,
            // which rounds to 0, and the effect does nothing.
            int delta = Mathf.RoundToInt(raw);
            if (delta == 0) return;

            if (delta > 0)
            {
                int headroom = Storage.HeadroomFor(Resource);
                // A gain larger than free space is cut to the headroom, and a full store means no
                // change.
                if (headroom < delta) delta = headroom;
                if (delta <= 0) return;
                Rt.AddStock(Resource, delta);
                Econ.NoteGain(Resource, delta);
            }
            else
            {
                int have = Rt.Stock(Resource);
                int take = -delta;
                // A loss cannot exceed current stock, and an empty store means no change.
                if (take > have) take = have;
                if (take == 0) return;
                Rt.AddStock(Resource, -take);
                Econ.NoteLoss(Resource, take);
            }
        }
    }
}
