// Stand-in for Photon PUN classic 1.x: the Photon Cloud region codes.
// Not Photon's code: written from the callers and Photon's public API documentation.
public enum CloudRegionCode
{
    eu = 0,
    us = 1,
    asia = 2,
    jp = 3,
    none = 4,
    au = 5,
    usw = 6,
    sa = 7,
    cae = 8,
    kr = 9,
    @in = 10,
    ru = 11,
    rue = 12
}
