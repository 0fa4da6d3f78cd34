// Stand-in for BEPUphysics (no registry serves it): only the members that the game calls, with the
// physics handed to Jitter2. The game's world is large (dice of 60 to 110 units, gravity 98.1), so
// lengths are scaled by LengthScale on their way into Jitter2 and back; times and masses are not.
using System;
using Jitter2;
using Jitter2.Collision;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using ContactData = BEPUphysics.CollisionTests.ContactData;
using JitterContacts = Jitter2.Dynamics.ContactData;

namespace BEPUphysics
{
    public class TimeStepSettings
    {
        public float TimeStepDuration = 1.0f / 60.0f;
    }

    public class ForceUpdater
    {
        readonly World world;
        internal ForceUpdater(World world) { this.world = world; }

        public Vector3 Gravity
        {
            set { world.Gravity = Space.ToJitter(value); }
        }
    }

    public struct RayCastResult
    {
        public Collidable HitObject;
    }

    public class Space
    {
        internal const float LengthScale = 0.1f;
        const int maximumStepsPerUpdate = 3;
        readonly World world = new World();
        float timeSinceLastStep;
        bool contactsToRead;

        public TimeStepSettings TimeStepSettings { get; } = new TimeStepSettings();
        public ForceUpdater ForceUpdater { get; }

        public Space()
        {
            ForceUpdater = new ForceUpdater(world);
            world.SubstepCount = 4;
            // The contacts are read before the first substep moves the bodies apart.
            world.PreStep += _ => contactsToRead = true;
            world.PreSubStep += _ =>
            {
                if (contactsToRead) RaiseContactsCreated();
                contactsToRead = false;
            };
        }

        internal static JVector ToJitter(Vector3 v) { return new JVector(v.X, v.Y, v.Z) * LengthScale; }
        internal static Vector3 FromJitter(JVector v) { return new Vector3(v.X, v.Y, v.Z) / LengthScale; }

        public void Add(Entity entity)
        {
            lock (world)
                entity.AddTo(world);
        }

        public void Remove(Entity entity)
        {
            lock (world)
                entity.RemoveFrom(world);
        }

        /// <summary>
        /// Takes as many steps of TimeStepDuration as the time given, with what is left carried over
        /// to the next call, and no more than three at once.
        /// </summary>
        public void Update(float dt)
        {
            timeSinceLastStep += dt;
            for (int i = 0; i < maximumStepsPerUpdate && timeSinceLastStep >= TimeStepSettings.TimeStepDuration; i++)
            {
                timeSinceLastStep -= TimeStepSettings.TimeStepDuration;
                lock (world)
                    world.Step(TimeStepSettings.TimeStepDuration, false);
            }
            timeSinceLastStep = Math.Min(timeSinceLastStep, TimeStepSettings.TimeStepDuration);
        }

        /// <summary>The nearest body that the ray meets within maximumLength.</summary>
        public bool RayCast(Ray ray, float maximumLength, out RayCastResult result)
        {
            result = new RayCastResult();
            float length = ray.Direction.Length();
            bool hit;
            IDynamicTreeProxy proxy;
            JVector normal;
            float lambda;
            lock (world)
                hit = world.DynamicTree.RayCast(ToJitter(ray.Position), ToJitter(ray.Direction), maximumLength / length,
                    null, null, out proxy, out normal, out lambda);
            Entity entity = hit ? (proxy as RigidBodyShape)?.RigidBody.Tag as Entity : null;
            if (entity == null) return false;
            result.HitObject = entity.CollisionInformation;
            return true;
        }

        /// <summary>Each contact point that this step made is told to both bodies that it joins.</summary>
        void RaiseContactsCreated()
        {
            foreach (RigidBody body in world.RigidBodies)
            {
                Entity entity = body.Tag as Entity;
                if (entity == null) continue;
                foreach (Arbiter arbiter in body.Contacts)
                {
                    Entity other = (arbiter.Body1 == body ? arbiter.Body2 : arbiter.Body1).Tag as Entity;
                    if (other == null) continue;
                    ref JitterContacts data = ref arbiter.Handle.Data;
                    RaiseIfNew(entity, other, arbiter, data.UsageMask & JitterContacts.MaskContact0, ref data.Contact0);
                    RaiseIfNew(entity, other, arbiter, data.UsageMask & JitterContacts.MaskContact1, ref data.Contact1);
                    RaiseIfNew(entity, other, arbiter, data.UsageMask & JitterContacts.MaskContact2, ref data.Contact2);
                    RaiseIfNew(entity, other, arbiter, data.UsageMask & JitterContacts.MaskContact3, ref data.Contact3);
                }
            }
        }

        static void RaiseIfNew(Entity entity, Entity other, Arbiter arbiter, uint used, ref JitterContacts.Contact contact)
        {
            if (used == 0 || (contact.Flag & JitterContacts.Contact.Flags.NewContact) == 0) return;
            // The normal points from the point on the second body toward the point on the first.
            JVector onBody1 = arbiter.Body1.Position + contact.RelativePosition1, onBody2 = arbiter.Body2.Position + contact.RelativePosition2;
            float depth = JVector.Dot(onBody1 - onBody2, contact.Normal) / LengthScale;
            entity.CollisionInformation.Events.RaiseContactCreated(other.CollisionInformation,
                new ContactData { PenetrationDepth = depth });
        }
    }
}

namespace BEPUphysics.Entities
{
    public class Entity
    {
        readonly Vector3 size;
        float mass;
        Vector3 position;
        internal RigidBody Body { get; private set; }

        /// <summary>A mass of zero or less makes a body that is moved only by the game.</summary>
        protected Entity(Vector3 position, Vector3 size, float mass)
        {
            this.position = position;
            this.size = size;
            this.mass = mass;
            CollisionInformation = new EntityCollidable(this);
        }

        public object Tag { get; set; }
        public EntityCollidable CollisionInformation { get; private set; }

        /// <summary>Jitter2 lets every resting body fall asleep, so this is only kept.</summary>
        public bool AllowStabilization { get; set; }

        internal void AddTo(World world)
        {
            Body = world.CreateRigidBody();
            Body.AddShape(new BoxShape(size.X * Space.LengthScale, size.Y * Space.LengthScale, size.Z * Space.LengthScale));
            Body.Position = Space.ToJitter(position);
            Body.Tag = this;
            if (mass > 0) Body.SetMassInertia(mass);
            else Body.MotionType = MotionType.Static;
        }

        internal void RemoveFrom(World world)
        {
            world.Remove(Body);
            Body = null;
        }

        public Vector3 Position
        {
            get { return Body == null ? position : Space.FromJitter(Body.Position); }
            set
            {
                position = value;
                if (Body == null) return;
                Body.Position = Space.ToJitter(value);
                Body.SetActivationState(true);
            }
        }

        public Quaternion Orientation
        {
            get
            {
                if (Body == null) return Quaternion.Identity;
                JQuaternion q = Body.Orientation;
                return new Quaternion(q.X, q.Y, q.Z, q.W);
            }
        }

        public Matrix WorldTransform
        {
            get { return Matrix.CreateFromQuaternion(Orientation) * Matrix.CreateTranslation(Position); }
        }

        /// <summary>A sleeping body does not move, whatever velocity it was left with.</summary>
        public Vector3 LinearVelocity
        {
            get { return Body == null || !Body.IsActive ? Vector3.Zero : Space.FromJitter(Body.Velocity); }
            set { if (Body != null) Body.Velocity = Space.ToJitter(value); }
        }

        public Vector3 AngularVelocity
        {
            set { if (Body != null) Body.AngularVelocity = new JVector(value.X, value.Y, value.Z); }
        }

        public Vector3 LinearMomentum
        {
            get { return LinearVelocity * Math.Max(mass, 0); }
        }

        /// <summary>An impulse (mass times velocity) given at a point in the world.</summary>
        public void ApplyImpulse(Vector3 location, Vector3 impulse)
        {
            lock (Body.World)
            {
                JVector j = Space.ToJitter(impulse), at = Space.ToJitter(location);
                Body.ApplyImpulse(j, at, true);
            }
        }

        public void BecomeKinematic()
        {
            lock (Body.World)
                Body.MotionType = MotionType.Kinematic;
        }

        public void BecomeDynamic(float mass)
        {
            this.mass = mass;
            lock (Body.World)
            {
                Body.MotionType = MotionType.Dynamic;
                Body.SetMassInertia(mass);
                Body.SetActivationState(true);
            }
        }
    }
}

namespace BEPUphysics.Entities.Prefabs
{
    public class Box : Entity
    {
        /// <summary>A box that does not move.</summary>
        public Box(Vector3 position, float width, float height, float length)
            : base(position, new Vector3(width, height, length), 0)
        {
        }

        public Box(Vector3 position, float width, float height, float length, float mass)
            : base(position, new Vector3(width, height, length), mass)
        {
        }
    }
}

namespace BEPUphysics.Collidables
{
    public class Collidable
    {
        public object Tag { get; set; }
    }
}

namespace BEPUphysics.Collidables.MobileCollidables
{
    public delegate void ContactCreatedEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair, ContactData contact);

    public class ContactEventManager
    {
        readonly EntityCollidable owner;
        internal ContactEventManager(EntityCollidable owner) { this.owner = owner; }

        public event ContactCreatedEventHandler<EntityCollidable> ContactCreated;

        internal void RaiseContactCreated(Collidable other, ContactData contact)
        {
            ContactCreated?.Invoke(owner, other, null, contact);
        }
    }

    public class EntityCollidable : Collidable
    {
        internal EntityCollidable(Entity entity)
        {
            Entity = entity;
            Events = new ContactEventManager(this);
        }

        public Entity Entity { get; private set; }
        public ContactEventManager Events { get; private set; }
    }
}

namespace BEPUphysics.NarrowPhaseSystems.Pairs
{
    /// <summary>The pair of bodies in touch; the game reads nothing of it.</summary>
    public class CollidablePairHandler
    {
    }
}

namespace BEPUphysics.CollisionTests
{
    public struct ContactData
    {
        /// <summary>How deep, in the game's lengths, the bodies overlap where they touch.</summary>
        public float PenetrationDepth;
    }
}
