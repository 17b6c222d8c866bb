/*
 * The stylus tracker's JSON record, field by field under the names it uses; coordinates are in
 * millimetres, angles in radians.
 */
namespace Obbetia.Core.Interop
{
    public class StylusStruct
    {
        public long time_stamp;
        public double[] tip_coord;
        public double[] hat_coord;
        public double[] quaternion;
        public double[] angle;
        public bool tip_visible;
        public bool hat_visible;
        public bool tracking;
    }
}
