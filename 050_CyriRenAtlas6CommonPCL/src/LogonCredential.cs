/*
 * Carries one user's logon details for one service through data contract serialization. Every
 * member marked DataMember is written, while Mobile is computed from ServiceDataPlatform and is
 * not written. IsReference = false means an instance referenced twice is written out twice rather
 * than shared.
 */
using System;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL
{
  [System.Runtime.Serialization.DataContract(Namespace = Constants.XML_NAMESPACE, IsReference = false)]
  public class LogonCredential
  {
    [System.Runtime.Serialization.DataMember]
    public string UserName { get; set; }

    [System.Runtime.Serialization.DataMember]
    public string Domain { get; set; }

    [System.Runtime.Serialization.DataMember]
    public string Password { get; set; }

    [System.Runtime.Serialization.DataMember]
    public string MachineUserName { get; set; }

    [System.Runtime.Serialization.DataMember]
    public string MachineUserDomainName {get; set;}

    [System.Runtime.Serialization.DataMember]
    public Guid ClientSessionId { get; set; }

    /// <summary>
    /// True only when ServiceDataPlatform is Mobile. It has no setter, so it always follows that
    /// property.
    /// </summary>
    public bool Mobile { get { return this.ServiceDataPlatform == DataPlatform.Mobile; } }

    [System.Runtime.Serialization.DataMember]
    public string DeviceName { get; set; }

    [System.Runtime.Serialization.DataMember]
    public DataPlatform ServiceDataPlatform { get; set; }

    /// <summary>
    /// ServiceId and ClientSessionId are Guids, so they default to Guid.Empty when not set.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public Guid ServiceId { get; set; }

    [System.Runtime.Serialization.DataMember]
    public bool RememberUserName { get; set; }

    [System.Runtime.Serialization.DataMember]
    public bool RememberPassword { get; set; }

    /// <summary>
    /// Determines whether or not to authenticate the user
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public bool RequireAuth { get; set; }
  }
}
