/*
 * Extension helpers that expose a ModifyObject's edit data as PropertyTableData and compute the
 * editor height from its rows.
 */
using Branelix.Zalsazo.Client.Objects;
using Branelix.Tools.Components.ModifyControl;

namespace Branelix.Pelvono.GUI.Objects
{
    public static class ModifyObjectGui
    {
        public static PropertyTableData Data(this ModifyObject mo)
        {
            // A null DatObj gives null; a DatObj of another type makes the cast throw.
            return (PropertyTableData) mo.DatObj;
        }

        /// <summary>
        /// Returns 150 when there is no data or no linked control; otherwise it sums the heights of
        /// the non-null rows, so rows of 20, 20 and 25 give 65, and an empty list gives 0.
        /// </summary>
        public static int Height(this ModifyObject o)
        {
            var dat = Data(o);
            if (dat == null)
                return 150;

            if (dat.LinkedControl == null)
                return 150;

            int resultHeight = 0;
            foreach (ARowFormat r in dat.RowsList)
            {
                if (r != null)
                    resultHeight += r.Height;
            }
            return resultHeight;
        }
    }

}
