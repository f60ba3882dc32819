/*
 * Tests Sphere and Catenary directly. Hanging builds a sphere of radius 32 on a rope of 200, and
 * the tests call Collision, SolveTOI and the Position setter on pairs of such spheres placed by
 * hand. The tests that build spheres call Device.Start first; the catenary test does not use
 * Device and runs on the runner's thread.
 */
using System;
using Microsoft.Xna.Framework;
using NewtonCradle;

/// <summary>The rules the swing rests on: collisions, time of impact, the rope's limit and the catenary.</summary>
public class PhysicsTests
{
    private static Sphere Hanging(float x, int mass = 1)
    {
        var sphere = new Sphere(new Ball { Mass = mass }) { Radius = 32 };
        sphere.TetherPosition = new Vector2(x, 232);
        sphere.Position = new Vector2(x, 432);
        return sphere;
    }

    [Fact]
    public void CollisionsExchangeMomentumAndLeaveSpheresMovingApartAlone()
    {
        Device.Run(() =>
        {
            Device.Start();
            // With centres 64 apart and a radius of 32, the spheres just touch.
            Sphere left = Hanging(400), right = Hanging(464);
            left.Velocity = new Vector2(300, 0);
            float volume = left.Collision(right);
            Assert.Equal(0, left.Velocity.X, 3);
            // Equal masses swap velocities, so all of the 300 passes to the right sphere.
            Assert.Equal(300, right.Velocity.X, 3);
            // The returned volume is the speed of the hit over 500: 300 / 500 = 0.6.
            Assert.Equal(300f / 500, volume, 3);

            // A heavier sphere keeps going: the impulse is shared by inverse mass.
            Sphere heavy = Hanging(400, 3), light = Hanging(464);
            heavy.Velocity = new Vector2(100, 0);
            heavy.Collision(light);
            // With masses 3 and 1 hit at 100: (3 - 1) / 4 × 100 = 50 and 2 × 3 / 4 × 100 = 150.
            Assert.Equal(50, heavy.Velocity.X, 3);
            Assert.Equal(150, light.Velocity.X, 3);

            Sphere apart = Hanging(400), other = Hanging(464);
            apart.Velocity = new Vector2(-100, 0);
            // Spheres moving apart get no impulse, and the volume is 0.
            Assert.Equal(0, apart.Collision(other));
            Assert.Equal(new Vector2(-100, 0), apart.Velocity);
            Assert.Equal(Vector2.Zero, other.Velocity);
            // At 164 apart the spheres do not touch, so nothing happens.
            Assert.Equal(0, Hanging(300).Collision(Hanging(464)));

            // A held sphere stays put whatever its mass is changed to: the other rebounds.
            Sphere mover = Hanging(400), held = Hanging(464);
            held.Fixed = true;
            ((Ball)Device.Private(held, "_ball")).Mass = 2;
            mover.Velocity = new Vector2(100, 0);
            mover.Collision(held);
            // The fixed sphere acts as immovable, so the mover's velocity is simply reversed.
            Assert.Equal(-100, mover.Velocity.X, 3);
            Assert.Equal(Vector2.Zero, held.Velocity);
        });
    }

    [Fact]
    public void SolveTOIFindsWhenApproachingSpheresTouch()
    {
        Device.Run(() =>
        {
            Device.Start();
            Sphere moving = Hanging(300), still = Hanging(400);
            moving.Velocity = new Vector2(400, 0);
            // Centres 100 apart must close to 64; covering 36 at 400 per second takes 0.09 s.
            Assert.InRange(moving.SolveTOI(still, 0.1f), 0.085f, 0.095f);
            // With a step of 0.01 they cannot touch in time, so the whole step is returned.
            Assert.Equal(0.01f, moving.SolveTOI(still, 0.01f));
            // Spheres already overlapping (40 apart) and at rest also get the whole step.
            Assert.Equal(0.1f, Hanging(400).SolveTOI(Hanging(440), 0.1f));
        });
    }

    [Fact]
    public void ASphereIsHeldWithinItsRopesLength()
    {
        Device.Run(() =>
        {
            Device.Start();
            Sphere sphere = Hanging(400);
            sphere.Position = new Vector2(400, 700);
            // The point is 468 below the tether, so it is pulled back to the rope's 200, giving
            // (400, 432).
            Assert.Equal(new Vector2(400, 432), sphere.Position);
            sphere.Position = new Vector2(450, 300);
            // A point within the rope, about 84 from the tether, is kept as set.
            Assert.Equal(new Vector2(450, 300), sphere.Position);
        });
    }

    [Fact]
    public void ACatenaryPassesThroughBothEnds()
    {
        // Ends at (100, 300) and (250, 260) with a rope of 200, which is longer than the 155
        // straight gap between them.
        Catenary.DelegateFunction f = Catenary.Generate(100, 300, 250, 260, 200);
        Assert.Equal(300, f(100), 2);
        Assert.Equal(260, f(250), 2);
        Assert.True(f(175) < 260, "the rope sags below both ends");

        // A rope too long for sinh at a first guess of dx / L still hangs from both ends.
        f = Catenary.Generate(0, 3000, 1500, 3000, 2000);
        Assert.Equal(3000, f(0), 2);
        Assert.Equal(3000, f(1500), 2);
    }
}
