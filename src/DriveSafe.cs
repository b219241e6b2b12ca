using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using LemonUI;
using LemonUI.Menus;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

public class DriveSafe : Script
{
    private bool isActive = false;
    private float lastTickTime;

    private LemonUI.ObjectPool pool;
    private LemonUI.Menus.NativeMenu mainMenu;
    private LemonUI.Menus.NativeItem toggleDriveSafeItem;
    private LemonUI.Menus.NativeItem toggleSafeSpeedItem;

    private Keys increaseSpeedKey;
    private Keys decreaseSpeedKey;
    private Keys leftSignalKey;
    private Keys rightSignalKey;
    private Keys hazardLightsKey;
    private Keys toggleMenuKey;

    private const float SpeedChangeKmH = 5f;  // Speed change in km/h
    private const float KmHToMS = 0.27778f;   // Conversion factor from km/h to m/s
    private const float SafeSpeedFactor = 0.5f;  // Slower speed in traffic
    private const float SpeedAdjustmentRate = 2.0f;  // Gradual speed adjustment rate in km/h per second

    private bool leftSignalOn = false;
    private bool rightSignalOn = false;
    private bool isSafeSpeedEnabled = false;
    private float maxSpeedKmH = 100f;  // Default max speed in km/h
    private float initialHeading = 0f;
    private string iniFilePath = "./scripts/DriveSafe.ini";

    public DriveSafe()
    {
        lastTickTime = Game.GameTime / 1000f;
        LoadKeyBindings();
        SetupMenu();
        KeyDown += OnKeyDown;
        Tick += OnTick;
    }

    private void Log(string message)
    {
        try
        {
            // This appends on every key press and speed clamp, so the log file grows for as long
            // as the script runs.
            File.AppendAllText("./scripts/DriveSafe_Debug.log", $"{DateTime.Now}: {message}\n");
        }
        catch (Exception ex)
        {
            // If the log path can't be written, each failed write shows a subtitle instead, hiding
            // any other on-screen message for 2.5 seconds.
            ShowNotification("Error writing to log file: " + ex.Message);
        }
    }

    private void LoadKeyBindings()
    {
        Log("Loading INI file for key bindings...");
        if (File.Exists(iniFilePath))
        {
            try
            {
                string[] lines = File.ReadAllLines(iniFilePath);
                foreach (string line in lines)
                {
                    string[] parts = line.Split('=');
                    // Splitting on '=' and requiring exactly two parts means a line with no '=' or
                    // with extra '=' signs is ignored.
                    if (parts.Length == 2)
                    {
                        string key = parts[0].Trim();
                        string value = parts[1].Trim();
                        // A line whose value is not a Keys name is skipped, so that binding stays
                        // at its default value, Keys.None.
                        if (Enum.TryParse(value, out Keys parsedKey))
                        {
                            switch (key)
                            {
                                case "IncreaseSpeedKey":
                                    increaseSpeedKey = parsedKey;
                                    break;
                                case "DecreaseSpeedKey":
                                    decreaseSpeedKey = parsedKey;
                                    break;
                                case "LeftSignalKey":
                                    leftSignalKey = parsedKey;
                                    break;
                                case "RightSignalKey":
                                    rightSignalKey = parsedKey;
                                    break;
                                case "HazardLightsKey":
                                    hazardLightsKey = parsedKey;
                                    break;
                                case "ToggleMenuKey":
                                    toggleMenuKey = parsedKey;
                                    break;
                            }
                        }
                    }
                }
                ShowNotification("INI file loaded successfully");
            }
            catch (Exception ex)
            {
                ShowNotification("Error loading INI file: " + ex.Message);
                Log("Error loading INI file: " + ex.Message);
            }
        }
        else
        {
            // The default file is read back once written, so its bindings apply at once.
            CreateDefaultIniFile();
            if (File.Exists(iniFilePath)) LoadKeyBindings();
        }
    }

    private void CreateDefaultIniFile()
    {
        try
        {
            File.WriteAllLines(iniFilePath, new string[]
            {
                "IncreaseSpeedKey=D3",
                "DecreaseSpeedKey=D1",
                "LeftSignalKey=D4",
                "RightSignalKey=D5",
                "HazardLightsKey=D2",
                "ToggleMenuKey=X"
            });
            ShowNotification("Default INI file created.");
        }
        catch (Exception ex)
        {
            ShowNotification("Error creating INI file: " + ex.Message);
            Log("Error creating INI file: " + ex.Message);
        }
    }

    private void SetupMenu()
    {
        pool = new ObjectPool();
        mainMenu = new LemonUI.Menus.NativeMenu("DriveSafe", "Select an option");
        toggleDriveSafeItem = new LemonUI.Menus.NativeItem("Toggle DriveSafe");
        toggleSafeSpeedItem = new LemonUI.Menus.NativeItem("Toggle Safe Speed");
        mainMenu.Add(toggleDriveSafeItem);
        mainMenu.Add(toggleSafeSpeedItem);
        pool.Add(mainMenu);

        mainMenu.ItemActivated += (sender, args) =>
        {
            LemonUI.Menus.NativeItem item = args.Item;
            if (item == toggleDriveSafeItem)
            {
                isActive = !isActive;
                ShowNotification("DriveSafe: " + (isActive ? "Enabled" : "Disabled"));
                Log("DriveSafe: " + (isActive ? "Enabled" : "Disabled"));
            }
            else if (item == toggleSafeSpeedItem)
            {
                isSafeSpeedEnabled = !isSafeSpeedEnabled;
                ShowNotification("Safe Speed: " + (isSafeSpeedEnabled ? "Enabled" : "Disabled"));
                Log("Safe Speed: " + (isSafeSpeedEnabled ? "Enabled" : "Disabled"));
            }
        };
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        Log($"Key Pressed: {e.KeyCode}");  // Log Key Presses

        if (e.KeyCode == toggleMenuKey)
        {
            mainMenu.Visible = !mainMenu.Visible;
            Log($"Menu Toggled: {mainMenu.Visible}");
        }
        else if (e.KeyCode == increaseSpeedKey)
        {
            AdjustMaxSpeed(SpeedChangeKmH);
            ShowNotification($"Max Speed Increased: {maxSpeedKmH} km/h");
            Log($"Max Speed Increased: {maxSpeedKmH} km/h");
        }
        else if (e.KeyCode == decreaseSpeedKey)
        {
            AdjustMaxSpeed(-SpeedChangeKmH);
            ShowNotification($"Max Speed Decreased: {maxSpeedKmH} km/h");
            Log($"Max Speed Decreased: {maxSpeedKmH} km/h");
        }
        else if (e.KeyCode == leftSignalKey)
        {
            ToggleLeftSignal();
        }
        else if (e.KeyCode == rightSignalKey)
        {
            ToggleRightSignal();
        }
        else if (e.KeyCode == hazardLightsKey)
        {
            ToggleHazardLights();
        }
    }

    private void ToggleLeftSignal()
    {
        leftSignalOn = !leftSignalOn;
        // Clearing the other side first means switching from right to left needs one press, not
        // two.
        rightSignalOn = false;  // Ensure only one signal is on at a time
        UpdateTurnSignals();
        Log($"Left Signal: {leftSignalOn}");  // Log Left Signal Toggle
    }

    private void ToggleRightSignal()
    {
        rightSignalOn = !rightSignalOn;
        leftSignalOn = false;  // Ensure only one signal is on at a time
        UpdateTurnSignals();
        Log($"Right Signal: {rightSignalOn}");  // Log Right Signal Toggle
    }

    private void ToggleHazardLights()
    {
        leftSignalOn = !leftSignalOn;
        // Both flags copy the new left state. If only the right signal was on, pressing the hazard
        // key turns both on instead of all off.
        rightSignalOn = leftSignalOn;  // Both lights on or off
        UpdateTurnSignals();
        Log($"Hazard Lights: {leftSignalOn}");  // Log Hazard Lights Toggle
    }

    private void UpdateTurnSignals()
    {
        // A turn is measured from the heading the car had when a signal was last switched.
        initialHeading = GTA.Game.Player.Character.CurrentVehicle?.Heading ?? initialHeading;
        if (leftSignalOn)
        {
            // The native's index 1 lights the left indicator and 0 lights the right one. Both
            // sides are written on every update so each light follows its flag.
            Function.Call(Hash.SET_VEHICLE_INDICATOR_LIGHTS, GTA.Game.Player.Character.CurrentVehicle, 1, true); // Turn on left signal
        }
        else
        {
            Function.Call(Hash.SET_VEHICLE_INDICATOR_LIGHTS, GTA.Game.Player.Character.CurrentVehicle, 1, false); // Turn off left signal
        }

        if (rightSignalOn)
        {
            Function.Call(Hash.SET_VEHICLE_INDICATOR_LIGHTS, GTA.Game.Player.Character.CurrentVehicle, 0, true); // Turn on right signal
        }
        else
        {
            Function.Call(Hash.SET_VEHICLE_INDICATOR_LIGHTS, GTA.Game.Player.Character.CurrentVehicle, 0, false); // Turn off right signal
        }
    }

    private void OnTick(object sender, EventArgs e)
    {
        pool.Process();  // Ensure the pool processes the menu

        // pool.Process runs before this return so the menu keeps drawing and taking input while
        // DriveSafe is disabled.
        if (!isActive) return;

        var vehicle = GTA.Game.Player.Character.CurrentVehicle;
        // Being on foot makes CurrentVehicle null. Stopping here keeps the vehicle calls below
        // from running.
        if (vehicle == null || !vehicle.IsDriveable) return;

        // Check if the vehicle is turning
        if (vehicle.IsOnAllWheels)
        {
            // A signal is cleared by a turn its own way. With hazards on, only the side of the
            // turn is cleared, leaving the other side lit.
            if (leftSignalOn && HasTurned(vehicle, true))
            {
                leftSignalOn = false;  // Turn off left signal after completing the turn
                UpdateTurnSignals();
            }
            else if (rightSignalOn && HasTurned(vehicle, false))
            {
                rightSignalOn = false;  // Turn off right signal after completing the turn
                UpdateTurnSignals();
            }
        }

        // GameTime is in milliseconds, so dividing by 1000 gives seconds. lastTickTime only
        // advances while the script is active, so the first tick after enabling sees a large
        // elapsed gap.
        float currentTime = Game.GameTime / 1000f;
        float elapsedTime = currentTime - lastTickTime;
        lastTickTime = currentTime;

        if (isActive)  // Ensure speed adjustment logic runs correctly when DriveSafe is enabled
        {
            AdjustSpeed(vehicle, elapsedTime);
        }

        SlowDownInTraffic(vehicle);
    }

    private bool HasTurned(Vehicle vehicle, bool isLeftTurn)
    {
        // Calculate the heading change
        float currentHeading = vehicle.Heading;
        // Heading is in degrees from 0 to 360. A change from 350 to 10 gives 340, which lands
        // outside the 30 to 330 window and so counts as no turn.
        float headingChange = Math.Abs(currentHeading - initialHeading);
        // Heading grows counter-clockwise, so a left turn raises it, modulo 360.
        bool turnedLeft = (currentHeading - initialHeading + 360) % 360 < 180;

        // Handle the wrap-around from 359 to 0 degrees
        if (headingChange > 30 && headingChange < 330 && turnedLeft == isLeftTurn)
        {
            initialHeading = currentHeading;  // Update the initial heading for the next turn
            return true;
        }

        return false;
    }

    private void AdjustSpeed(Vehicle vehicle, float elapsedTime)
    {
        // Determine the max speed based on whether safe speed is enabled
        float maxSpeed = isSafeSpeedEnabled ? Math.Min(maxSpeedKmH, 100f) : maxSpeedKmH;

        // Apply the speed limit based on the current setting
        if (vehicle.Speed > maxSpeed * KmHToMS)
        {
            // This is a hard clamp applied each tick, not the gradual rate SpeedAdjustmentRate
            // suggests. elapsedTime is passed in but never read here.
            vehicle.Speed = maxSpeed * KmHToMS;  // Enforce max speed limit
            Log($"Speed Adjusted to: {maxSpeed} km/h");  // Log the speed adjustment
        }
    }

    private void AdjustMaxSpeed(float changeKmH)
    {
        if (isSafeSpeedEnabled)
        {
            // Ensure that safe speed is capped at 100 km/h, but can be increased or decreased
            maxSpeedKmH = Math.Max(Math.Min(maxSpeedKmH + changeKmH, 100f), 20f);
        }
        else
        {
            // Allow up to 250 km/h without the safe speed restriction
            maxSpeedKmH = Math.Max(Math.Min(maxSpeedKmH + changeKmH, 250f), 20f);
        }
    }

    private void ShowNotification(string message)
    {
        GTA.UI.Screen.ShowSubtitle(message, 2500);
    }

    private void SlowDownInTraffic(Vehicle vehicle)
    {
        if (!isSafeSpeedEnabled) return;

        Vector3 forwardVector = vehicle.ForwardVector;
        float forwardDistanceRange = 15.0f; // Distance ahead to check for nearby vehicles
        vehicle.Model.GetDimensions(out Vector3 minimumDimensions, out Vector3 maximumDimensions);
        float vehicleWidth = (maximumDimensions.X - minimumDimensions.X) / 2; // Calculate half of the vehicle's width

        // Get all nearby vehicles within the specified range, nearest first
        foreach (var nearbyVehicle in World.GetNearbyVehicles(vehicle.Position, forwardDistanceRange).OrderBy(v => (v.Position - vehicle.Position).Length()))
        {
            if (nearbyVehicle != vehicle) // Make sure not to compare the vehicle to itself
            {
                Vector3 directionToNearbyVehicle = nearbyVehicle.Position - vehicle.Position;
                float distanceToNearbyVehicle = directionToNearbyVehicle.Length();

                // Check if the nearby vehicle is primarily in front, within the calculated lateral offset
                float forwardDotProduct = Vector3.Dot(directionToNearbyVehicle.Normalized, forwardVector.Normalized);
                // With a unit forward vector, the cross product length is the sideways distance in metres.
                float lateralDistance = Vector3.Cross(forwardVector, directionToNearbyVehicle).Length();

                // Check if the nearby vehicle is close in front and within the lateral boundaries
                if (forwardDotProduct > 0.95f && distanceToNearbyVehicle < forwardDistanceRange && lateralDistance <= vehicleWidth)
                {
                    // Match the speed of the lead vehicle if both are within the 20-45 km/h range
                    float leadVehicleSpeedKmH = nearbyVehicle.Speed * (1 / KmHToMS);
                    // The range check uses the player's speed and the lead vehicle's speed, both
                    // converted from m/s to km/h with the same factor used just above.
                    if (vehicle.Speed * (1 / KmHToMS) >= 20 && vehicle.Speed * (1 / KmHToMS) <= 45 && leadVehicleSpeedKmH >= 20 && leadVehicleSpeedKmH <= 45)
                    {
                        vehicle.Speed = Math.Min(vehicle.Speed, nearbyVehicle.Speed); // Match the speed of the lead vehicle, never speeding up
                    }
                    else if (leadVehicleSpeedKmH > maxSpeedKmH / 2)
                    {
                        vehicle.Speed = Math.Min(vehicle.Speed, nearbyVehicle.Speed); // Match speed if the lead vehicle is faster than half the max speed, never speeding up
                    }
                    else
                    {
                        vehicle.Speed = Math.Min(vehicle.Speed, maxSpeedKmH * KmHToMS * SafeSpeedFactor);  // Slow down towards the half max speed
                    }
                    break;  // Break after adjusting based on the nearest vehicle in front
                }
            }
        }
    }


}
