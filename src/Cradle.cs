/*
 * Simulates and draws pendulum balls hanging from fixed tether points, with Cradle holding the
 * assets, rope length and gravity direction that every Sphere reads. Each Sphere wraps a Ball,
 * reading and writing its Position and Velocity and mirroring its color and mass through
 * PropertyChanged. Update integrates one step with fourth-order Runge–Kutta under gravity and a
 * rope that can go slack but not stretch. WillTouch, SolveTOI and Collision find and resolve
 * contact with another sphere. Draw renders a straight rope when taut and a sampled catenary when
 * slack, plus optional vector arrows and mass labels.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace NewtonCradle
{
    public static class Cradle
    {
        public static float Floor;

        public static Texture2D BallTexture, BallTextureMask, Wire;

        public static Texture2D BlueArrow, BlueShaft, RedArrow, RedShaft;

        public static SpriteFont SegoeWPBlack;

        public static SoundEffectInstance Clack;

        public static Vector2 ShaftOrigin, ArrowOrigin;
        public static float ShaftLength;

        public static Vector2 WireOrigin;

        public static Vector2 SphereOrigin;
        /// <summary>
        /// Rope length in pixels, which the Position setter and Update test distances from
        /// TetherPosition against. TetherLength2 must stay equal to its square, since nothing here
        /// recomputes it.
        /// </summary>
        public static float TetherLength = 200.0f;
        public static float TetherLength2 = 200.0f * 200.0f; // TetherLength ^ 2

        /// <summary>
        /// Direction of gravity in screen coordinates, where y grows downward. Update multiplies it
        /// by the strength option, and DrawRope rotates the catenary into its frame whenever it is
        /// not exactly UnitY.
        /// </summary>
        public static Vector2 Gravity = Vector2.UnitY;
    }

    public class Sphere
    {
        public Vector2 TetherPosition;

        public float Radius;

        #region my private vars
        private Ball _ball;
        private float _mass;
        /// <summary>
        /// Inverse mass used by Collision; it is zero while Fixed, because the mass is then
        /// positive infinity.
        /// </summary>
        private float _invMass;
        private Color _color;
        #endregion

        public Vector2 Acceleration;

        private bool _fixed = false;

        /// <summary>
        /// Subscribes to the ball's changes so color and mass stay in step. The color is rebuilt
        /// from R, G and B only, so the drawn ball is opaque.
        /// </summary>
        public Sphere(Ball ball)
        {
            _ball = ball;

            _ball.PropertyChanged += _ball_PropertyChanged;

            var c = _ball.BallBackground.Color;
            _color = new Color(c.R, c.G, c.B);

            _mass = _ball.Mass;
            _invMass = 1 / _mass;
        }

        void _ball_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BallBackground")
            {
                var c = _ball.BallBackground.Color;
                _color = new Color(c.R, c.G, c.B);
            }
            else if (e.PropertyName == "Mass")
            {
                // A Mass change while Fixed keeps the infinite mass, so a pinned ball stays
                // immovable.
                _mass = _fixed ? float.PositiveInfinity : _ball.Mass;
                _invMass = 1 / _mass;
            }
        }

        #region public properties
        public Vector2 Position
        {
            get
            {
                return _ball.Position;
            }
            // A position farther than TetherLength from the tether is pulled back onto that circle
            // along the same line, while closer points are kept as given so the rope can go slack.
            // Example: tether (0,0), value (0,300) and length 200 give delta (0,-300), scaled by
            // 200/300 to (0,-200), so the ball lands at (0,200).
            set
            {
                Vector2 delta = TetherPosition - value;
                var norm = delta.LengthSquared();
                if (norm > Cradle.TetherLength2)
                {
                    delta *= Cradle.TetherLength / (float)Math.Sqrt(norm);
                    _ball.Position = TetherPosition - delta;
                }
                else
                {
                    _ball.Position = value;
                }
            }
        }

        public Vector2 Velocity
        {
            get
            {
                return _ball.Velocity;
            }
            set
            {
                _ball.Velocity = value;
            }
        }

        /// <summary>
        /// Setting it either way zeroes Velocity. True gives infinite mass and zero inverse mass,
        /// so Collision pushes only the other sphere; false restores the ball's own mass.
        /// </summary>
        public bool Fixed
        {
            get
            {
                return _fixed;
            }
            set
            {
                _fixed = value;
                Velocity = Vector2.Zero;
                _mass = _fixed ? float.PositiveInfinity : _ball.Mass;
                _invMass = 1 / _mass;
            }
        }
        #endregion

        /// <summary>
        /// Draws one stretched wire sprite when the rope is within a pixel of full length.
        /// Otherwise it draws a chain of short sprites along a catenary of length TetherLength.
        /// </summary>
        private void DrawRope(SpriteBatch spriteBatch)
        {
            Vector2 d = Position - TetherPosition;
            float distance = d.Length();
            float angle = (float)Math.Atan2(d.Y, d.X);

            if (Cradle.TetherLength - distance < 1.0f)
            {
                spriteBatch.Draw(Cradle.Wire, TetherPosition, null, Color.White, angle, Cradle.WireOrigin, new Vector2(distance / Cradle.Wire.Width, 1), SpriteEffects.None, 1);
                return;
            }
            else
            {
                // The catenary maths works with y growing upward, so screen y is flipped about
                // 480.
                float P1x = Position.X, P1y = 480f - Position.Y;
                float P2x = TetherPosition.X, P2y = 480f - TetherPosition.Y;

                float gravityCos = 1, gravitySin = 0;

                if (Cradle.Gravity != Vector2.UnitY)
                {
                    // Angle between gravity and straight down. Both endpoints are rotated by it so
                    // gravity points down in the frame the catenary is solved in, and each sample
                    // is rotated back below.
                    double gravityAngle = Math.Atan2(Cradle.Gravity.Y, Cradle.Gravity.X) - Math.PI / 2;
                    gravityCos = (float)Math.Cos(gravityAngle);
                    gravitySin = (float)Math.Sin(gravityAngle);

                    float tmp = P1x * gravityCos - P1y * gravitySin;
                    P1y = P1x * gravitySin + P1y * gravityCos;
                    P1x = tmp;

                    tmp = P2x * gravityCos - P2y * gravitySin;
                    P2y = P2x * gravitySin + P2y * gravityCos;
                    P2x = tmp;
                }

                // A nearly vertical slack rope is drawn as one straight sprite, because Generate
                // divides by the horizontal span. The sprite is (TetherLength − height)/2 longer
                // than the gap. When the ball is above the tether, the start moves down by that
                // pad so the sprite ends at the ball.
                if (Cradle.Gravity == Vector2.UnitY && Math.Abs(d.X) < 1.0f)
                {
                    float height = Math.Abs(d.Y);
                    float heightPad = (Cradle.TetherLength - height) / 2.0f;
                    Vector2 offset = Vector2.UnitY * (d.Y < 0 ? heightPad : 0);
                    spriteBatch.Draw(Cradle.Wire, TetherPosition + offset, null, Color.White, angle, Cradle.WireOrigin, new Vector2((height + heightPad) / Cradle.Wire.Width, 1), SpriteEffects.None, 1);
                    return;
                }

                // Generate needs its first point to be the left one, so the endpoints are ordered
                // by x, and y1 and y2 follow whichever point was picked.
                double x1 = Math.Min(P1x, P2x), y1 = (x1 == P1x) ? P1y : P2y;
                double x2 = Math.Max(P1x, P2x), y2 = (x1 == P1x) ? P2y : P1y;

                // Samples run from the tether toward the ball in TetherLength steps. With length
                // 200, i goes from 1 to 199, so the last sample sits one step short of the ball.
                float xInc = (P1x - P2x) / Cradle.TetherLength;

                Catenary.DelegateFunction f = Catenary.Generate(x1, y1, x2, y2, Cradle.TetherLength);

                Vector2 start = TetherPosition;

                for (int i = 1; i < Cradle.TetherLength; i++)
                {
                    var x = P2x + i * xInc;
                    var y = (float)f(x);

                    // Inverse of the earlier rotation, taking the sample back to screen
                    // orientation before y is flipped.
                    if (Cradle.Gravity != Vector2.UnitY)
                    {
                        float tmp = x * gravityCos + y * gravitySin;
                        y = -x * gravitySin + y * gravityCos;
                        x = tmp;
                    }

                    var end = new Vector2(x, 480f - y);
                    var delta = end - start;

                    // Each sprite is rotated and stretched to span from the previous point to this
                    // one, beginning at TetherPosition.
                    spriteBatch.Draw(Cradle.Wire, start, null, Color.White, (float)Math.Atan2(delta.Y, delta.X), Cradle.WireOrigin, new Vector2(delta.Length() / Cradle.Wire.Width, 1), SpriteEffects.None, 1);
                    start = end;
                }
            }
        }

        /// <summary>
        /// Draws the rope, optional acceleration (blue) and velocity (red) arrows, a 0.2-scale copy
        /// of the ball at the tether, the ball itself and an optional mass label, each at its own
        /// layer depth.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            DrawRope(spriteBatch);

            // Vectors: Acceleration
            if (App.Options.ShowVectors)
            {
                // The acceleration is divided by a scale proportional to the gravity option. The
                // shaft sprite is stretched to the resulting length and the arrowhead placed at
                // its end.
                float scale = 133f * App.Options.Gravity;
                float angle = (float)Math.Atan2(Acceleration.Y, Acceleration.X);
                float length = Acceleration.Length() / scale;

                spriteBatch.Draw(Cradle.BlueShaft, Position, null, Color.White, angle, Cradle.ShaftOrigin, new Vector2(length / Cradle.ShaftLength, 1), SpriteEffects.None, 0.9f);
                spriteBatch.Draw(Cradle.BlueArrow, Position + Acceleration / scale, null, Color.White, angle, Cradle.ArrowOrigin, 1, SpriteEffects.None, 0.9f);
            }

            if (App.Options.ShowVectors)
            {
                // Velocity uses a scale proportional to the square root of the gravity option
                // instead.
                float scale = 20f * (float)Math.Sqrt(App.Options.Gravity);
                float angle = (float)Math.Atan2(Velocity.Y, Velocity.X);
                float length = Velocity.Length() / scale;

                spriteBatch.Draw(Cradle.RedShaft, Position, null, Color.White, angle, Cradle.ShaftOrigin, new Vector2(length / Cradle.ShaftLength, 1), SpriteEffects.None, 0.9f);
                spriteBatch.Draw(Cradle.RedArrow, Position + Velocity / scale, null, Color.White, angle, Cradle.ArrowOrigin, 1, SpriteEffects.None, 0.9f);
            }

            spriteBatch.Draw(Cradle.BallTexture, TetherPosition, null, _color, 0, Cradle.SphereOrigin, 0.2f, SpriteEffects.None, 0.3f);
            spriteBatch.Draw(Cradle.BallTextureMask, TetherPosition, null, Color.White, 0, Cradle.SphereOrigin, 0.2f, SpriteEffects.None, 0.2f);

            spriteBatch.Draw(Cradle.BallTexture, Position, null, _color, 0, Cradle.SphereOrigin, 1, SpriteEffects.None, 0.1f);
            spriteBatch.Draw(Cradle.BallTextureMask, Position, null, Color.White, 0, Cradle.SphereOrigin, 1, SpriteEffects.None, 0.05f);

            // Masses:
            if (App.Options.ShowMass)
            {
                Vector2 delta = Position - TetherPosition;
                var angle = (float)Math.Atan2(delta.Y, delta.X);
                var m = _ball.Mass.ToString();
                var measure = Cradle.SegoeWPBlack.MeasureString(m);

                // The label is turned to the rope's angle minus a quarter turn and centred on the
                // ball using half its measured size.
                spriteBatch.DrawString(Cradle.SegoeWPBlack, m, Position, Color.WhiteSmoke, angle - (float)(Math.PI / 2), measure / 2, 1.0f, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Advances the ball by dt with classic fourth-order Runge–Kutta. Each stage applies the
        /// same rope rule at its trial position and velocity, and Position and Velocity become the
        /// 1-2-2-1 weighted averages. A Fixed ball is frozen with zero velocity and acceleration.
        /// With dt zero, as Collision calls it, the position is only re-clamped by the setter, and
        /// any velocity that would stretch a taut rope is removed.
        /// </summary>
        public void Update(float dt)
        {
            if (Fixed)
            {
                Velocity = Vector2.Zero;
                Acceleration = Vector2.Zero;
                return;
            }

            // The rope counts as taut once the ball is within 0.1 pixel of full length.
            float threshold = .1f;
            float half = dt / 2;

            // Gravity is computed once and reused by all four stages.
            Vector2 gravity1 = Cradle.Gravity * (8f * 1335f * App.Options.Gravity); // gravitational acceleration
            Vector2 position1 = Position;
            Vector2 delta1 = TetherPosition - position1;
            Vector2 velocity1 = Velocity;
            Vector2 totalAccel1 = gravity1;

            float distance1 = delta1.Length();
            // Taut rope: delta becomes the unit vector toward the tether. A negative dot product
            // means the velocity would stretch the rope, so its radial part is dropped. Tangential
            // speed squared over TetherLength is added as centripetal acceleration toward the
            // tether, and gravity pulling away from the tether is cancelled as tension.
            if (Cradle.TetherLength - distance1 <= threshold)
            {
                delta1 /= distance1;
                if (velocity1 != Vector2.Zero)
                {
                    float dot1 = Vector2.Dot(delta1, velocity1);
                    Vector2 cancel1 = velocity1 - delta1 * dot1;
                    // This adjusted velocity1 also enters the final average, not only this stage.
                    if (dot1 < 0) velocity1 = cancel1;
                    totalAccel1 += delta1 * cancel1.LengthSquared() / Cradle.TetherLength;
                }
                float proj1 = Vector2.Dot(gravity1, delta1);
                if (proj1 < 0)
                    totalAccel1 -= delta1 * proj1;
            }

            // Stages two and three sample the half step using the previous stage's velocity and
            // acceleration; stage four samples the full step.
            Vector2 position2 = position1 + velocity1 * half;
            Vector2 delta2 = TetherPosition - position2;
            Vector2 velocity2 = velocity1 + totalAccel1 * half;
            Vector2 totalAccel2 = gravity1;

            float distance2 = delta2.Length();
            if (Cradle.TetherLength - distance2 <= threshold)
            {
                delta2 /= distance2;
                if (velocity2 != Vector2.Zero)
                {
                    float dot2 = Vector2.Dot(delta2, velocity2);
                    Vector2 cancel2 = velocity2 - delta2 * dot2;
                    if (dot2 < 0) velocity2 = cancel2;
                    totalAccel2 += delta2 * cancel2.LengthSquared() / Cradle.TetherLength;
                }
                float proj2 = Vector2.Dot(gravity1, delta2);
                if (proj2 < 0)
                    totalAccel2 -= delta2 * proj2;
            }

            Vector2 position3 = position1 + velocity2 * half;
            Vector2 delta3 = TetherPosition - position3;
            Vector2 velocity3 = velocity1 + totalAccel2 * half;
            Vector2 totalAccel3 = gravity1;

            float distance3 = delta3.Length();
            if (Cradle.TetherLength - distance3 <= threshold)
            {
                delta3 /= distance3;
                if (velocity3 != Vector2.Zero)
                {
                    float dot3 = Vector2.Dot(delta3, velocity3);
                    Vector2 cancel3 = velocity3 - delta3 * dot3;
                    if (dot3 < 0) velocity3 = cancel3;
                    totalAccel3 += delta3 * cancel3.LengthSquared() / Cradle.TetherLength;
                }
                float proj3 = Vector2.Dot(gravity1, delta3);
                if (proj3 < 0)
                    totalAccel3 -= delta3 * proj3;
            }

            Vector2 position4 = position1 + velocity3 * dt;
            Vector2 delta4 = TetherPosition - position4;
            Vector2 velocity4 = velocity1 + totalAccel3 * dt;
            Vector2 totalAccel4 = gravity1;

            float distance4 = delta4.Length();
            if (Cradle.TetherLength - distance4 <= threshold)
            {
                delta4 /= distance4;
                if (velocity4 != Vector2.Zero)
                {
                    float dot4 = Vector2.Dot(delta4, velocity4);
                    Vector2 cancel4 = velocity4 - delta4 * dot4;
                    if (dot4 < 0) velocity4 = cancel4;
                    totalAccel4 += delta4 * cancel4.LengthSquared() / Cradle.TetherLength;
                }
                float proj4 = Vector2.Dot(gravity1, delta4);
                if (proj4 < 0)
                    totalAccel4 -= delta4 * proj4;
            }

            // Assigning through the Position setter re-clamps the result to the rope length.
            Position = position1 + (dt / 6) * (velocity1 + 2 * velocity2 + 2 * velocity3 + velocity4);
            Velocity = velocity1 + (dt / 6) * (totalAccel1 + 2 * totalAccel2 + 2 * totalAccel3 + totalAccel4);
            // Averaged acceleration, kept only for the arrows drawn by Draw.
            Acceleration = (totalAccel1 + 2 * totalAccel2 + 2 * totalAccel3 + totalAccel4) / 6;
        }

        /// <summary>
        /// Extrapolates both spheres linearly over dt and compares the squared gap with (2R)². It
        /// uses only this sphere's radius, so both are treated as the same size.
        /// </summary>
        public bool WillTouch(Sphere sphere2, float dt)
        {
            return (Position + Velocity * dt - (sphere2.Position + sphere2.Velocity * dt)).LengthSquared() < 4 * Radius * Radius;
        }

        /// <summary>
        /// Returns dt when the spheres already overlap or will not overlap by the end of dt.
        /// Otherwise it bisects [0, dt] for a time where the squared gap is at most 0.01 inside
        /// (2R)². Five halvings leave an interval of dt/32, and the last midpoint is returned even
        /// if the tolerance was not met.
        /// </summary>
        public float SolveTOI(Sphere sphere2, float dt)
        {
            const float thres = -0.01f;

            Vector2 delta = this.Position - sphere2.Position;

            // Holds the squared contact distance (2R)², not a sum of radii.
            float combinedRadius = 4 * this.Radius * this.Radius;

            if (delta.LengthSquared() < combinedRadius)
                return dt;

            if (!WillTouch(sphere2, dt))
                return dt;

            float min = 0;
            float max = dt;

            float mid = (min + max) / 2;

            for (int i = 0; i < 5; i++)
            {
                Vector2 p = this.Position + this.Velocity * mid -
                            (sphere2.Position + sphere2.Velocity * mid);

                float value = p.LengthSquared() - combinedRadius;
                if (thres <= value && value <= 0)
                {
                    return mid;
                }

                // Still apart at mid means contact comes later; otherwise the overlap is too deep
                // and contact came earlier.
                if (value > 0)
                {
                    min = mid;
                    mid = (min + max) / 2;
                }
                else
                {
                    max = mid;
                    mid = (min + max) / 2;
                }
            }

            return mid;
        }

        /// <summary>
        /// Resolves overlap with sphere2 and, if the two approach, exchanges momentum along the
        /// line of centres. Returns 0 when apart or separating, else min(|normal speed|/500, 1).
        /// </summary>
        public float Collision(Sphere sphere2)
        {
            Vector2 delta = this.Position - sphere2.Position;
            float combinedRadius = 4 * this.Radius * this.Radius;
            float d = delta.LengthSquared();

            if (d > combinedRadius)
                return 0;

            float length = (float)Math.Sqrt(d);

            float penetrationDepth = 2 * this.Radius - length;
            float invMass1 = _invMass;
            float invMass2 = sphere2._invMass;
            float sumMass = invMass1 + invMass2;

            // Experimental code for docking
            if (sumMass == 0)
            {
                // With both spheres at infinite mass the inverse masses sum to zero, so both are
                // treated as equal unit masses to avoid dividing by zero.
                invMass1 = invMass2 = 1;
                sumMass = 2;
            }

            // Normalize delta
            delta = delta / length;

            // Penetration resolution
            if (penetrationDepth > .1f)
            {
                // Overlap deeper than 0.1 pixel is split in proportion to inverse mass, so a Fixed
                // sphere does not move.
                Position += delta * penetrationDepth * invMass1 / sumMass;
                sphere2.Position -= delta * penetrationDepth * invMass2 / sumMass;
            }

            // Don't handle collision if objects are moving apart
            Vector2 relativeVelocity = Velocity - sphere2.Velocity;

            if (relativeVelocity == Vector2.Zero)
                return 0;

            // delta points from sphere2 toward this sphere, so a positive component means they are
            // already separating.
            float directionalVelocity = Vector2.Dot(relativeVelocity, delta);

            if (directionalVelocity > 0)
                return 0;

            // Calcuate Impulse scalar

            // Direct update code
            float impulse = 2 * directionalVelocity / sumMass;
            // The impulse 2v/(1/m1+1/m2) gives a perfectly elastic response. Example with unit
            // masses, delta (1,0), this moving at (-100,0) and sphere2 at rest: v is -100 and the
            // impulse is -100. This sphere stops and sphere2 leaves at (-100,0), so the velocities
            // swap.
            Vector2 impulseVector = delta * impulse;

            Velocity = (Velocity - impulseVector * invMass1);
            sphere2.Velocity = (sphere2.Velocity + impulseVector * invMass2);

            // Zero-length updates reapply the rope rule so the new velocities cannot stretch a
            // taut rope, and they refresh Acceleration.
            Update(0);
            sphere2.Update(0);

            double dV = Math.Abs(directionalVelocity);

            // Strength in the range 0 to 1, saturating at a normal speed of 500; a speed of 100
            // gives 0.2.
            return (float)Math.Min(dV / 500, 1);
        }
    }
}
