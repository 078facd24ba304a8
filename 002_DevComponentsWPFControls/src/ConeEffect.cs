/*
 * Renders the input through the pixel shader loaded from ShaderEffects\Cone.ps, which the class
 * summary describes as rotated sampling around a center within an angle range. Each instance gets
 * the shader plus three scalar parameters, Center, Angle and MaxSampleAngle, all exposed as
 * dependency properties. WPF copies each parameter into a shader constant register whenever it
 * changes.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Applies a rotated sampling around a certain center with a 
    /// specific angle range.
    /// </summary>
    public class ConeEffect : ShaderEffect
    {
        #region Static
        /// <summary>
        /// A single PixelShader instance is shared by every ConeEffect, and the static constructor
        /// sets its source once.
        /// </summary>
        private static PixelShader _pixelShader = new PixelShader();

        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(ConeEffect), 0);
        /// <summary>
        /// Center defaults to (0.5, 0.5) and goes to constant register 0. Angle and MaxSampleAngle
        /// use registers 1 and 2, so these indices must match the compiled shader.
        /// </summary>
        public static readonly DependencyProperty CenterProperty =
            DependencyProperty.Register("Center", typeof(Point), typeof(ConeEffect),
                                      new UIPropertyMetadata(new Point(0.5, 0.5), PixelShaderConstantCallback(0)));
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(ConeEffect),
                      new UIPropertyMetadata((double)0, PixelShaderConstantCallback(1)));
        public static readonly DependencyProperty MaxSampleAngleProperty =
            DependencyProperty.Register("MaxSampleAngle", typeof(double), typeof(ConeEffect),
                      new UIPropertyMetadata((double)0.99, PixelShaderConstantCallback(2)));

        static ConeEffect()
        {
            // MakePackUri resolves this relative path against this assembly's component resources.
            string file = @"ShaderEffects\Cone.ps";

            _pixelShader.UriSource = file.MakePackUri();
        }
        #endregion

        #region Ctor
        public ConeEffect()
        {
            PixelShader = _pixelShader;

            // Pushing each property once sends its default value to the shader. Without these
            // calls, the registers stay unset until a property is changed.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(CenterProperty);
            UpdateShaderValue(AngleProperty);
            UpdateShaderValue(MaxSampleAngleProperty);
        }
        #endregion

        #region Members
        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public Point Center
        {
            get { return (Point)GetValue(CenterProperty); }
            set { SetValue(CenterProperty, value); }
        }

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        public double MaxSampleAngle
        {
            get { return (double)GetValue(MaxSampleAngleProperty); }
            set { SetValue(MaxSampleAngleProperty, value); }
        }
        #endregion
    }
}
