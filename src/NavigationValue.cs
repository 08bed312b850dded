/*
 * Stores eight scores for a maneuver state: four route values, two team values, distance and
 * angles. CombineMax folds candidate actions into one accumulator by keeping, per field, the
 * higher of the current score and the action plus forward score, and GetValue then reads the one
 * field matching a NavigationPolicy.
 */
using UnityEngine;

// predictive maneuvering with team logic
[System.Serializable]
public struct NavigationValue
{
    // maneuvers
    public Vector4 routes; // for separate routes
    public Vector2 teams; // angle between teams
    public float distance; // distance between teams
    public float angles; // angle between bandits

    // initialize to same value for all fields
    public NavigationValue(float val)
    {
        routes = new Vector4(val, val, val, val);
        teams = new Vector2(val, val);
        distance = val;
        angles = val;
    }

    // select best combination of values for given action values
    public void CombineMax(ref NavigationValue action, ref NavigationValue forward)
    {
        // route selection
        routes.x = Mathf.Max(routes.x, action.routes.x + forward.routes.x);
        // Each field is maximized on its own, so after several actions the fields may come from
        // different actions; for example routes.y of 2 with action 1 and forward 3 becomes 4,
        // while a routes.y of 5 would stay 5.
        routes.y = Mathf.Max(routes.y, action.routes.y + forward.routes.y);
        routes.z = Mathf.Max(routes.z, action.routes.z + forward.routes.z);
        routes.w = Mathf.Max(routes.w, action.routes.w + forward.routes.w);

        // intent selection
        teams.x = Mathf.Max(teams.x, action.teams.x + forward.teams.x);
        teams.y = Mathf.Max(teams.y, action.teams.y + forward.teams.y);
        distance = Mathf.Max(distance, action.distance + forward.distance);
        angles = Mathf.Max(angles, action.angles + forward.angles);
    }

    // get single value by a given combat policy
    public float GetValue(NavigationPolicy policy)
    {
        switch (policy)
        {
            case NavigationPolicy.Route0:
                return routes.x;
            case NavigationPolicy.Route1:
                return routes.y;
            case NavigationPolicy.Route2:
                return routes.z;
            case NavigationPolicy.Route3:
                return routes.w;
            case NavigationPolicy.Team0:
                return teams.x;
            case NavigationPolicy.Team1:
                return teams.y;
            case NavigationPolicy.Distance:
                return distance;
            case NavigationPolicy.Angles:
                return angles;
            default:
                // Policies not listed here get float.MinValue, which ranks below any larger score
                // when policies are compared.
                return float.MinValue;
        }
    }

    // zero for all fields
    public static NavigationValue zero = new NavigationValue(0.0f);
}
