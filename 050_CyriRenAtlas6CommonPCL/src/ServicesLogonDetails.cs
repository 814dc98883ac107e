/*
 * Collects one user's logon settings together with a list of services and credentials keyed by
 * Guid. The two credential dictionaries are created on first read, so callers can add to them
 * without checking for null. Assigning null resets a dictionary, and a fresh empty one is created
 * on the next read. Domain and UserNameWithoutDomain split UserName at a backslash.
 */
using CyriRen.Atlas6.Common.PCL.ServiceType;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.Common.PCL
{
  public class ServicesLogonDetails
  {
    /// <summary>
    /// These backing fields stay null until a getter runs or a setter assigns them.
    /// </summary>
    private Dictionary<Guid, LogonCredential> _logonCredentialsDictionary;
    private Dictionary<Guid, LogonCredential> _cloudStorageCredentialsCredentialDictionary;

    [System.Runtime.Serialization.DataMember]
    public IList<Service> Services { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string UserName { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string Password { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string MachineUserName { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string MachineUserDomainName { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string DeviceName { get; set; }
    [System.Runtime.Serialization.DataMember]
    public bool RememberUserName { get; set; }
    [System.Runtime.Serialization.DataMember]
    public bool RememberPassword { get; set; }

    /// <summary>
    /// The getter never returns null: if the field is null, it creates and keeps an empty
    /// dictionary, so repeated reads share the same instance.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public Dictionary<Guid, LogonCredential> LogonCredentialsDictionary
    {
      get
      {
        if (_logonCredentialsDictionary == null)
        {
          _logonCredentialsDictionary = new Dictionary<Guid, LogonCredential>();
        }
        return _logonCredentialsDictionary;
      }
      set { _logonCredentialsDictionary = value; }
    }

    /// <summary>
    /// Behaves the same way as LogonCredentialsDictionary, with its own separate backing field.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public Dictionary<Guid, LogonCredential> CloudStorageCredentialsDictionary
    {
      get
      {
        if (_cloudStorageCredentialsCredentialDictionary == null)
        {
          _cloudStorageCredentialsCredentialDictionary = new Dictionary<Guid, LogonCredential>();
        }
        return _cloudStorageCredentialsCredentialDictionary;
      }
      set { _cloudStorageCredentialsCredentialDictionary = value; }
    }

    /// <summary>
    ///(If present) the bit before the '\' in Username;
    ///exmaple: username = test\abc
    ///then domain returns 'test'
    /// </summary>
    public string Domain
    {
      get
      {
        // A name without a backslash gives an empty string, a leading backslash ("\abc") also
        // gives an empty string, and a null UserName throws.
        return UserName.Contains(@"\") ? UserName.Split('\\')[0] : string.Empty;
      }
    }

    /// <summary>
    /// if the username contains '\', then it only returns the portion after the '\'
    /// example: username = test\abc
    /// UserNameWithoutDomain = abc
    /// </summary>
    public string UserNameWithoutDomain
    {
      get
      {
        // Split returns every part and only the part at index 1 is taken: "a\b\c" gives "b", and
        // "abc\" gives an empty string.
        return UserName.Contains(@"\") ? UserName.Split('\\')[1] : UserName;
      }
    }
  }
}
