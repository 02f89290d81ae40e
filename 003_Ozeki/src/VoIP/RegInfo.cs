/*
 * Holds the registration status of one user agent and raises PropertyChanged whenever a backed
 * property is assigned, even when the value is unchanged. The auto-properties
 * DefaultExpirationTime, Contacts and RegistrationRequired raise no event. Setting State also
 * recomputes IsRegistered, whose setter is private, so that flag follows State alone.
 * RemainingExpires is not stored; it is worked out on each read from LastRegisterDate, Expires and
 * the clock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ozeki.VoIP;

public class RegInfo : INotifyPropertyChanged
{
    private int expires;
    private int serverMinExpires;
    private string registerInstanceId;
    private DateTime? lastRegisterDate;
    private RegState state;
    private RegError error;
    private int statusCode;
    private string reasonPhrase;
    private string userAgentName;
    private string userAgentVersion;
    private bool isRegistered;


    public int DefaultExpirationTime
    {
        get;
        set;
    }
        
    public int Expires 
    {
        get { return expires; }
        set
        {
            expires = value;
            OnPropertyChanged("Expires");
        }
    }

    public int ServerMinExpires
    {
        get { return serverMinExpires; }
        set{
            serverMinExpires = value;
            OnPropertyChanged("ServerMinExpires");
        }
    }

    public string RegisterInstanceID
    {
        get { return registerInstanceId; }
        set
        {
            registerInstanceId = value;
            OnPropertyChanged("RegisterInstanceID");
        }
    }

    public DateTime? LastRegisterDate
    {
        get { return lastRegisterDate; }
        set
        {
            lastRegisterDate = value;
            OnPropertyChanged("LastRegisterDate");
        }
    }

    public RegState State
    {
        get{ return state;}
        set
        {
            state = value;
            // IsRegistered is updated, and raises its own event, before the State event fires, so
            // State listeners already see the matching flag.
            IsRegistered = value.IsRegistered();
            OnPropertyChanged("State");
        }
    }

    public RegError Error
    {
        get { return error; }
        set
        {
            error = value;
            OnPropertyChanged("Error");
        }
    }

    public int StatusCode
    {
        get { return statusCode; }
        set
        {
            statusCode = value;
            OnPropertyChanged("StatusCode");
        }
    }

    public string ReasonPhrase
    {
        get { return reasonPhrase; }
        set
        {
            reasonPhrase = value;
            OnPropertyChanged("ReasonPhrase");
        }
    }

    public string UserAgentName
    {
        get { return userAgentName; }
        set
        {
            userAgentName = value;
            OnPropertyChanged("UserAgentName");
        }
    }

    public string UserAgentVersion
    {
        get { return userAgentVersion; }
        set
        {
            userAgentVersion = value;
            OnPropertyChanged("UserAgentVersion");
        }
    }

    public IEnumerable<SIPAddress> Contacts
    {
        get;
        set;
    }

    public bool RegistrationRequired
    {
        get;
        set;
    }

    public bool IsRegistered
    {
        get { return isRegistered; }
        private set
        {
            isRegistered = value;
            OnPropertyChanged("IsRegistered");
        }
    }

    public int RemainingExpires
    {
        get
        {
            // Zero is returned when no registration time was recorded or when the state is not
            // RegistrationSucceeded.
            if (!LastRegisterDate.HasValue) return 0;
            if (!IsRegistered) return 0;
            // Example: registered at 10:00:00 with Expires 3600 and read at 10:59:00, this gives
            // 60 seconds; UpdateExpires stamps with DateTime.Now too, so both sides use the local
            // clock.
            TimeSpan ts = LastRegisterDate.Value.AddSeconds(Expires) - DateTime.Now;
            // The cast drops fractional seconds, and the clamp bounds are 0 and int.MaxValue.
            return Common.MathHelper.Clamp((int)ts.TotalSeconds, 0, int.MaxValue);
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged(string propetyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propetyName));
    }

    /// <summary>
    /// StatusCode and ReasonPhrase go through their setters, but no handler can be attached yet, so
    /// no event is seen; Contacts starts as an empty list and registration defaults to required.
    /// </summary>
    public RegInfo()
    {
        this.StatusCode = 0;
        this.ReasonPhrase = string.Empty;
        this.UserAgentName = string.Empty;
        this.Contacts = new List<SIPAddress>();
        this.RegistrationRequired = true;
    }
}
