/*
 * Lists twenty resource kinds from Array (0) through Xml (19), followed by a catch-all Unknown
 * member with value 20.
 */
namespace DALSAFEN.Logic.TenSolution.TenProject.ApkProject.Resources
{
    public enum ResourceType
    {
        Array,
        Anim,
        Animator,
        Attr,
        Bool,
        Color,
        Dimen,
        Drawable,
        Fraction,
        Id,
        Integer,
        Interpolator,
        Layout,
        Menu,
        Mipmap,
        Plurals,
        Raw,
        String,
        Style,
        Xml,

        //extra
        Unknown
    }
}
