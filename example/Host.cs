// The host program: does the game's part in loading and running DriveSafe, on the stand-ins in stubs/.
// It puts the player in a car, creates the real DriveSafe, then reads lines from standard input (see
// README.md) and after each one prints the player's car.
using GTA;
using GTA.Math;
using System;
using System.Globalization;
using System.IO;
using Keys = System.Windows.Forms.Keys;

public static class Host
{
    private static Vehicle car;
    private static DriveSafe script;

    public static void Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Run(line);
        }
    }

    public static void Start()
    {
        Directory.CreateDirectory("./scripts");
        Game.PressedControls.Clear();
        World.Vehicles.Clear();
        car = AddCar(new Vector3(0, 0, 0), 0);
        Game.Player.Character.CurrentVehicle = car;
        script = new DriveSafe();
    }

    public static void Run(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        switch (words.Length > 0 ? words[0] : "")
        {
            case "tick":
                Game.GameTime += 100;
                script.RaiseTick();
                Game.PressedControls.Clear();
                break;
            case "speed":
                car.Speed = Number(words[1]) / 3.6f;
                break;
            case "heading":
                car.Heading = Number(words[1]);
                break;
            case "car":
                // AHEAD_M metres in front of the player's car and RIGHT_M metres to its right.
                float ahead = Number(words[1]), right = words.Length > 3 ? Number(words[3]) : 0;
                Vector3 forward = car.ForwardVector;
                AddCar(new Vector3(car.Position.X + forward.X * ahead + forward.Y * right, car.Position.Y + forward.Y * ahead - forward.X * right, car.Position.Z), Number(words[2]));
                break;
            case "walk":
                Game.Player.Character.CurrentVehicle = null;
                break;
            default:
                if (!Enum.TryParse(line.Trim(), out Keys key))
                {
                    Console.WriteLine($"Unknown line: {line}");
                    break;
                }
                // The game maps these keys to the frontend controls that menus take.
                if (key == Keys.Up) Game.PressedControls.Add(Control.FrontendUp);
                if (key == Keys.Down) Game.PressedControls.Add(Control.FrontendDown);
                if (key == Keys.Return) Game.PressedControls.Add(Control.FrontendAccept);
                script.RaiseKeyDown(key);
                break;
        }
        Console.WriteLine($"Car: {car.Speed * 3.6f:0} km/h, heading {car.Heading}, left indicator {(car.LeftIndicatorLightOn ? "on" : "off")}, right indicator {(car.RightIndicatorLightOn ? "on" : "off")}");
    }

    // A driveable car, 2 m wide, on all wheels, heading 0.
    private static Vehicle AddCar(Vector3 position, float speedKmH)
    {
        var vehicle = new Vehicle { Position = position, Speed = speedKmH / 3.6f, Model = new Model(new Vector3(-1, -2.5f, -0.7f), new Vector3(1, 2.5f, 0.7f)) };
        World.Vehicles.Add(vehicle);
        return vehicle;
    }

    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
}
