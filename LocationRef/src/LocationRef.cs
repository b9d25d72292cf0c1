/*
 * Caches the latest position fix and the satellite precision values read from a LocationAccess
 * object, and hands them to callers through raw pointers. GetCurrentLocation alone refreshes that
 * cache, and only while enabled. GetLastKnownLocation and GetSatelliteData just copy cached values
 * out. Start and Stop toggle the enabled flag, which begins true.
 */
using Acquire.Tools.WPF;
using System;
using System.Runtime.InteropServices;

internal class LocationRef : IDisposable
{
  private LocationAccess m_Location;
  private double m_Lat;
  private double m_Long;
  private double m_Elev;
  private double m_ErrorRadius;
  private double m_ElevError;
  private bool m_bEnabled;
  private double m_HDOP;
  private double m_PDOP;
  private uint m_SpatialReferenceId;

  public LocationRef()
  {
    m_Lat = 0.0;
    m_Long = 0.0;
    m_Elev = 0.0;
    m_ErrorRadius = 0.0;
    m_ElevError = 0.0;
    m_HDOP = 0.0;
    m_PDOP = 0.0;
    m_SpatialReferenceId = 0U;
    m_bEnabled = true;
    m_Location = new Acquire.Tools.WPF.LocationAccess();
  }

  private void ReleaseManaged()
  {
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public unsafe bool GetCurrentLocation(double* lat, double* lon, double* elev, double* accuracy)
  {
    *lat = m_Lat;
    *lon = m_Long;
    *elev = m_Elev;
    *accuracy = m_ErrorRadius;
    // The pointers are filled from the cache before this check, so a stopped or failed read still
    // reports the last known fix, or zeros before any fix.
    if (!m_bEnabled)
      return false;
    m_Location.Location();
    if (m_Location.IsAvailable)
    {
      m_Lat = m_Location.Latitude;
      m_Long = m_Location.Longitude;
      m_Elev = m_Location.Altitude;
      m_ErrorRadius = m_Location.Accuracy;
      // HDOP, PDOP and the reference id are cached only here, so GetSatelliteData returns zeros
      // until a read succeeds.
      m_HDOP = m_Location.HDOP;
      m_PDOP = m_Location.PDOP;
      m_SpatialReferenceId = m_Location.SpatialReferenceId;
      *lat = m_Lat;
      *lon = m_Long;
      *elev = m_Elev;
      *accuracy = m_ErrorRadius;
      return true;
    }
    return false;
  }

  public unsafe void GetLastKnownLocation(double* lat, double* lon, double* elev, double* accuracy)
  {
    *lat = m_Lat;
    *lon = m_Long;
    *elev = m_Elev;
    *accuracy = m_ErrorRadius;
  }

  public unsafe void GetSatelliteData(double* hdop, double* pdop, uint* spatialReferenceId)
  {
    *hdop = m_HDOP;
    *pdop = m_PDOP;
    *spatialReferenceId = m_SpatialReferenceId;
  }

  public void Stop()
  {
    m_bEnabled = false;
  }

  public void Start()
  {
    m_bEnabled = true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public bool IsEnabled()
  {
    return m_bEnabled;
  }

  protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
  {
    // A call with false does nothing.
    if (disposing)
      this.ReleaseManaged();
  }

  public void Dispose()
  {
    this.Dispose(true);
    GC.SuppressFinalize(this);
  }
}
