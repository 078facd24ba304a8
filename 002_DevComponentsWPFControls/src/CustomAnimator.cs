using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Defines a transition animation using a storyboard and a transform.
    /// </summary>
    public class CustomAnimator : TransitionAnimationProvider
    {
        /// <summary>
        /// Identifies the <see cref="EnteringStoryboard"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EnteringStoryboardProperty =
            DependencyProperty.Register( "EnteringStoryboard", typeof( Storyboard ), typeof( CustomAnimator ),
            new PropertyMetadata( null ) );

        /// <summary>
        /// Gets or sets the storyboard to use when entering a view.
        /// </summary>
        /// <value>The storyboard to use when entering a view.</value>
        public Storyboard EnteringStoryboard
        {
            get { return (Storyboard)GetValue( EnteringStoryboardProperty ); }
            set { SetValue( EnteringStoryboardProperty, value ); }
        }

        /// <summary>
        /// Identifies the <see cref="ExitingStoryboard"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ExitingStoryboardProperty =
            DependencyProperty.Register( "ExitingStoryboard", typeof( Storyboard ), typeof( CustomAnimator ),
            new PropertyMetadata( null ) );

        /// <summary>
        /// Gets or sets the storyboard to use when exiting a view.
        /// </summary>
        /// <value>The storyboard to use when exiting a view.</value>
        public Storyboard ExitingStoryboard
        {
            get { return (Storyboard)GetValue( ExitingStoryboardProperty ); }
            set { SetValue( ExitingStoryboardProperty, value ); }
        }

        /// <summary>
        /// Identifies the <see cref="Transform"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TransformProperty =
            DependencyProperty.Register( "Transform", typeof( Transform ), typeof( CustomAnimator ),
            new PropertyMetadata( null ) );

        /// <summary>
        /// Gets or sets the transformation to use on a view before applying the animation.
        /// </summary>
        /// <value>The transformation to use on a view before applying the animation.</value>
        public Transform Transform
        {
            get { return (Transform)GetValue( TransformProperty ); }
            set { SetValue( TransformProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the transformation origin to use on an entering view before applying the animation.
        /// </summary>
        /// <value>The transformation origin to use on an entering view before applying the animation.</value>
        public Point? EnteringTransformOrigion { get; set; }

        /// <summary>
        /// Gets or sets the transformation origin to use on a leaving view before applying the animation.
        /// </summary>
        /// <value>The transformation origin to use on a leaving view before applying the animation.</value>
        public Point? ExitingTransformOrigion { get; set; }

        /// <summary>
        /// Prepares the storyboard for applying the transition animation to the specified view.
        /// </summary>
        /// <param name="target">The view to configure the storyboard to .</param>
        /// <param name="flags">Possible flags that define the transition animation semantics.</param>
        /// <returns>The fully configured <see cref="Storyboard"/> or null if no storyboard is defined for the specified <paramref name="flags"/>.</returns>
        protected override Storyboard PrepareEnteringViewStoryboard( UIElement target,
            TransitionAnimationFlags flags = TransitionAnimationFlags.None )
        {
            // The same storyboard instance is returned on every call and its children are
            // retargeted to the given view, so it should not be shared by views that animate at
            // the same time.
            Storyboard storyboard = this.EnteringStoryboard;
            if ( storyboard == null )
                return null;

            // A clone is assigned so that each view gets its own transform; storyboard children
            // that animate the transform then affect only this view and leave the template
            // unchanged.
            if ( this.Transform != null )
                target.RenderTransform = this.Transform.Clone();

            // The origin is applied only when set; otherwise the view keeps its current
            // RenderTransformOrigin.
            if(this.EnteringTransformOrigion.HasValue)
                target.RenderTransformOrigin = this.EnteringTransformOrigion.Value;

            foreach ( Timeline child in storyboard.Children )
            {
                DependencyObject targetObject = null;
                // A child with a TargetName is bound to the first descendant with that name, and a
                // child without one is bound to the view itself.
                string childTarget = Storyboard.GetTargetName(child);
                if (childTarget != null)
                {
                    targetObject = target.GetFirstDescendent<FrameworkElement>(
                        e => e.Name == childTarget);
                }
                else
                {
                    targetObject = target;
                }

                // When no descendant matches the name, the child keeps whatever target it already
                // had, which may be a view from an earlier transition.
                if(targetObject != null)
                    Storyboard.SetTarget( child, targetObject );
            }

            return storyboard;
        }

        /// <summary>
        /// Prepares the storyboard for applying the transition animation to the specified view.
        /// </summary>
        /// <param name="target">The view to configure the storyboard to .</param>
        /// <param name="flags">Possible flags that define the transition animation semantics.</param>
        /// <returns>The fully configured <see cref="Storyboard"/> or null if no storyboard is defined for the specified <paramref name="flags"/>.</returns>
        protected override Storyboard PrepareLeavingViewStoryboard( UIElement target,
            TransitionAnimationFlags flags = TransitionAnimationFlags.None )
        {
            // The same storyboard instance is returned each time and retargeted to the leaving
            // view, so it cannot drive two leaving views at once.
            Storyboard storyboard = this.ExitingStoryboard;
            if ( storyboard == null )
                return null;

            // Each view is given its own clone of the transform, so animating it does not change
            // the shared Transform value.
            if ( this.Transform != null )
                target.RenderTransform = this.Transform.Clone();

            if(this.ExitingTransformOrigion.HasValue)
                target.RenderTransformOrigin = this.ExitingTransformOrigion.Value;

            // Children are resolved the same way as for the entering view: a named child goes to
            // the matching descendant, an unnamed child goes to the view.
            foreach ( Timeline child in storyboard.Children )
            {
                UIElement targetObject;
                string childTarget = Storyboard.GetTargetName(child);
                if (childTarget != null)
                {
                    targetObject = target.GetFirstDescendent<FrameworkElement>(
                        e => e.Name == childTarget);
                }
                else
                {
                    targetObject = target;
                }

                if(targetObject != null)
                    Storyboard.SetTarget( child, targetObject );
            }

            return storyboard;
        }
    }
}
