/// <summary>
/// Sets how a spline's PaintGates switch on. The values are fixed, so None stays the zero default
/// for unset fields.
/// </summary>
public enum PaintGateLayout
{
    None = 0, // This spline doesn't use PaintGates.
    ActivatingPerLap = 1, // In this mode one or more PaintGates are activated per lap. When a player plows into them they are disabled until the start of the next lap.
    AllActivatedAtStart = 2, // In this mode all PaintGates on this spline are turned on. When a player plows into them they are disabled.
    AllForewarnedButUnavailable = 3, // In this mode the PaintGates on this spline are never turned on, and no trigger is built for them.
}
