/*
 * Declares a scene node type that adds nothing to what FxScene already provides.
 */
namespace M10Structure2.Contents.Containers.Scenes
{
    public class FxHitbox : FxScene
    {
        public FxHitbox()
        {
            
        }
    }
}
