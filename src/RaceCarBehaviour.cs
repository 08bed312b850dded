/*
 * Base component giving race-car parts a reference to their owning car.
 */
using UnityEngine;

public abstract class RaceCarBehaviour : MonoBehaviour
{
    [ReadOnly]
    public RaceCar owner;
}
