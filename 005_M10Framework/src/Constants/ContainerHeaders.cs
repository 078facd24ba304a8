/*
 * Integer header values that identify kinds of raw container. Loading code compares a raw
 * container's Header against them; SpecificProperty, for example, finds a property's name child by
 * matching PropertyNameContainer.
 */
namespace M10Framework.Constants
{
    static class ContainerHeaders
    {
        public const int MainContainer = 2089545097;
        public const int MainTextureContainer = 1923772523;
        public const int MainFontContainer = 353013009;
        public const int MainSceneContainer = 230755422;
        public const int ProtectionContainer = 1449751156;
        public const int PropertyContainer = 583371562;
        public const int PropertyNameContainer = 2089386022;
        public const int PropertyValueContainer = 239748898;
        public const int ContainerTypeChildContainer = 2089627879;
        public const int ControlTypeContainer = 2102509175;
        public const int ControlTypeContainer2 = 663326087;
    }
}
