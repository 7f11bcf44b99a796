// The package the server's gson users import (asset/animation/serialization/AnimationIO.cs);
// none of its classes is called, so it is declared empty.
namespace com.google.gson.reflect
{
}
