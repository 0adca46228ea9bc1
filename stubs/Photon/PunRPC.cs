// Stand-in for Photon PUN classic 1.x: the [PunRPC] attribute.
// Not Photon's code: written from the callers and Photon's public API documentation.
using System;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}
