// Stand-in for Photon PUN classic 1.x: the Photon Cloud region codes.
// Not Photon's code: written from the callers and Photon's public API documentation.
public enum CloudRegionCode
{
    eu = 0,
    us = 1,
    asia = 2,
    jp = 3,
    none = 4
}
