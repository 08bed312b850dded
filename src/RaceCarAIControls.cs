/// <summary>
///     The control values of an AI controlled RaceCar. The behaviour tree tasks find them on the blackboard
///     under "controls" and set them; the car's AI controller hands them to the driver.
/// </summary>
public class RaceCarAIControls
{
    public float steeringInput;
    public float throttleInput;
    public float brakingInput;
    public float tightTurnInput;
    public float strafingInput;

    public bool painting;
    public bool puckFiring;

    public void Reset()
    {
        steeringInput = 0f;
        throttleInput = 0f;
        brakingInput = 0f;
        tightTurnInput = 0f;
        strafingInput = 0f;

        painting = false;
        puckFiring = false;
    }
}
