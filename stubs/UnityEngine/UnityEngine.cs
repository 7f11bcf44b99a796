// Stand-in for the game engine (UnityEngine): the engine is not on these machines. Types are added as the scripts need them.
namespace UnityEngine { }
