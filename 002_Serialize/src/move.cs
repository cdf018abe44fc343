/*
 * An animator state behaviour with no overridden callbacks, so it does nothing.
 */
using UnityEngine;

public class move : StateMachineBehaviour {

}
