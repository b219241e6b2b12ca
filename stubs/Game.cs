// Stand-in for the game and for ScriptHookVDotNet3, which the NuGet registry here doesn't serve and
// which needs the game to run. It holds only what DriveSafe uses, plus what the host program and the
// tests need to set up the world and to see what the script did: no physics, no traffic.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public abstract class Script
    {
        public event KeyEventHandler KeyDown;
        public event EventHandler Tick;

        // The host's part: the game raises these for each script it has loaded.
        public void RaiseKeyDown(Keys key) => KeyDown?.Invoke(this, new KeyEventArgs(key));
        public void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
    }

    public enum Control { FrontendUp, FrontendDown, FrontendAccept }

    public static class Game
    {
        public static int GameTime { get; set; }  // in milliseconds
        public static Player Player { get; } = new Player();
        // The frontend controls pressed in this frame: the host sets them and clears them after a tick.
        public static HashSet<Control> PressedControls { get; } = new HashSet<Control>();
    }

    public class Player
    {
        public Ped Character { get; } = new Ped();
    }

    public class Ped
    {
        public Vehicle CurrentVehicle { get; set; }  // null on foot
    }

    public class Model
    {
        private readonly Vector3 minimum, maximum;

        public Model(Vector3 minimum, Vector3 maximum)
        {
            this.minimum = minimum;
            this.maximum = maximum;
        }

        public void GetDimensions(out Vector3 minimum, out Vector3 maximum)
        {
            minimum = this.minimum;
            maximum = this.maximum;
        }
    }

    public class Vehicle
    {
        public bool IsDriveable { get; set; } = true;
        public bool IsOnAllWheels { get; set; } = true;
        public float Heading { get; set; }  // in degrees: 0 is north (+Y), growing counter-clockwise
        public float Speed { get; set; }  // in m/s
        public Vector3 Position { get; set; }
        public Model Model { get; set; }
        public bool LeftIndicatorLightOn { get; set; }
        public bool RightIndicatorLightOn { get; set; }

        public Vector3 ForwardVector
        {
            get
            {
                double radians = Heading * System.Math.PI / 180;
                return new Vector3((float)-System.Math.Sin(radians), (float)System.Math.Cos(radians), 0);
            }
        }
    }

    public static class World
    {
        public static List<Vehicle> Vehicles { get; } = new List<Vehicle>();

        public static Vehicle[] GetNearbyVehicles(Vector3 position, float radius) =>
            Vehicles.Where(vehicle => (vehicle.Position - position).Length() <= radius).ToArray();
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 operator -(Vector3 left, Vector3 right) => new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);

        public float Length() => (float)System.Math.Sqrt(Dot(this, this));

        public Vector3 Normalized
        {
            get
            {
                float length = Length();
                return new Vector3(X / length, Y / length, Z / length);
            }
        }

        public static float Dot(Vector3 left, Vector3 right) => left.X * right.X + left.Y * right.Y + left.Z * right.Z;

        public static Vector3 Cross(Vector3 left, Vector3 right) =>
            new Vector3(left.Y * right.Z - left.Z * right.Y, left.Z * right.X - left.X * right.Z, left.X * right.Y - left.Y * right.X);
    }
}

namespace GTA.Native
{
    public enum Hash { SET_VEHICLE_INDICATOR_LIGHTS }

    public class InputArgument
    {
        public object Value { get; }

        private InputArgument(object value)
        {
            Value = value;
        }

        public static implicit operator InputArgument(Vehicle value) => new InputArgument(value);
        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(bool value) => new InputArgument(value);
    }

    public static class Function
    {
        // Does what the game does with the one native DriveSafe calls.
        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            // SET_VEHICLE_INDICATOR_LIGHTS(vehicle, index, on): index 1 is the left indicator, 0 the
            // right one. With no vehicle (on foot) nothing happens.
            if (hash == Hash.SET_VEHICLE_INDICATOR_LIGHTS && arguments[0].Value is Vehicle vehicle)
            {
                if ((int)arguments[1].Value == 1)
                {
                    vehicle.LeftIndicatorLightOn = (bool)arguments[2].Value;
                }
                else
                {
                    vehicle.RightIndicatorLightOn = (bool)arguments[2].Value;
                }
            }
        }
    }
}

namespace GTA.UI
{
    public static class Screen
    {
        // Prints the subtitle on a line of its own, where the game shows it for duration ms.
        public static void ShowSubtitle(string message, int duration) => Console.WriteLine(message);
    }
}
