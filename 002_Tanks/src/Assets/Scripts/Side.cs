/*
 * Declares an empty class Side in the Assets.Scripts namespace, with no members.
 */
using UnityEngine;

namespace Assets.Scripts {
    class Side {
    }
}
