/*
 * Spins a small loading indicator. When the canvas loads, four bullets are placed on a circle of
 * radius 5 around (5,5). While the control is visible, a dispatcher timer turns a rotate transform
 * by 36 degrees every 75 ms. Becoming visible starts the timer and attaches the tick handler;
 * becoming hidden or unloading stops the timer and detaches the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Shapes;

namespace MigratePermission
{
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        private readonly DispatcherTimer _timer;

        public CircularProgressBar()
        {
            InitializeComponent();
            // ContextIdle priority lets ticks run only after higher-priority dispatcher work, so
            // the spin gives way to layout and input.
            _timer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher);
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 75);
        }

        private void StartBouncing()
        {
            _timer.Tick += UpdateAnimation;
            _timer.Start();
        }

        private void StopBouncing()
        {
            _timer.Stop();
            _timer.Tick -= UpdateAnimation;
        }

        private void UpdateAnimation(object sender, EventArgs e)
        {
            // Ten steps of 36 degrees make one full turn, and the modulo keeps Angle between 0 and
            // 324: for example 324 + 36 = 360, which wraps to 0.
            RotationRotateTransform.Angle = (RotationRotateTransform.Angle + 36) % 360;
        }

        private void MainCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            PlaceBullets(Ellipse1, Math.PI, 0, 2 * Math.PI / 10);
            PlaceBullets(Ellipse2, Math.PI, 2, 2 * Math.PI / 10);
            PlaceBullets(Ellipse3, Math.PI, 4, 2 * Math.PI / 10);
            PlaceBullets(Ellipse4, Math.PI, 6, 2 * Math.PI / 10);
        }

        /// <summary>
        /// Puts the bullet's top-left corner at angle basex + baseMulti*mod on a radius-5 circle.
        /// For example, baseMulti 2 with mod 2π/10 gives 1.4π, so Left ≈ 5 − 4.76 = 0.24 and Top ≈
        /// 5 − 1.55 = 3.45.
        /// </summary>
        private void PlaceBullets(Ellipse bullet, double basex, double baseMulti, double mod)
        {
            bullet.SetValue(Canvas.LeftProperty, 5 + Math.Sin(basex + baseMulti * mod) * 5);
            bullet.SetValue(Canvas.TopProperty, 5 + Math.Cos(basex + baseMulti * mod) * 5);
        }

        private void MainCanvas_Unloaded(object sender, RoutedEventArgs e)
        {
            StopBouncing();
        }

        private void UserControl_IsVisibleChanged(object sender,
                                                  DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue) StartBouncing();
            else StopBouncing();
        }
    }
}
