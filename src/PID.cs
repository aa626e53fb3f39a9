using System;

/// <summary>
/// The PID controller the level camera follows the player's height with.
/// </summary>
[Serializable]
public class PID
{
    public float P = 8, I = 0.5f, D = 0.1f;
    // The level shows letterbox bars (RenderScreen keeps them during the act card fade).
    public bool Letterboxed;
    float integral, lastError;

    public float Step(float error, float dt)
    {
        integral += error * dt;
        var derivative = (error - lastError) / dt;
        lastError = error;
        return P * error + I * integral + D * derivative;
    }

    public void ResetError()
    {
        integral = lastError = 0;
    }
}
