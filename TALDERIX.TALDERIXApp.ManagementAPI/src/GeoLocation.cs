/*
 * Holds a position as three doubles plus a free-text location string.
 */
using TALDERIX.TALDERIXApp.ManagementAPI.Storage;

namespace TALDERIX.TALDERIXApp.ManagementAPI;

public class GeoLocation
{
	public double Latitude;

	public double Longitude;

	public double Altitude;

	public string Location;
}
