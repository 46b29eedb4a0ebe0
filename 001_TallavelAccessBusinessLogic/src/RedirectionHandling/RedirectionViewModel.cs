/*
 * Bindable model of one redirection whose stored string Value has the form 'target,time,flag'.
 * FillPropertiesFromValue parses it into Target, Time, RedirectionMode and TimedOrBusy, and
 * FillValueFromProperties rebuilds it from them. Each setter returns early on an equal value;
 * otherwise it stores the value, in most cases marks IsChanged, and raises PropertyChanged for
 * itself and for the computed properties that read it. Parsing goes through the same setters, so
 * loading a value also raises notifications and sets IsChanged.
 */
using Tallavel.Access.BusinessLogic.ContactHandling;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tallavel.Access.BusinessLogic.RedirectionHandling
{
  public class RedirectionViewModel : INotifyPropertyChanged
  {
    #region Fields

    private int _systemId;
    private string _address = string.Empty;
    private string _entity = string.Empty;
    private string _label = string.Empty;
    private string _value = string.Empty;
    private string _target = string.Empty;
    private bool _isVoicemail;
    private bool _isActive;
    /// <summary>
    /// Starts as Timed; every FillPropertiesFromValue call sets it again.
    /// </summary>
    private RedirectionMode _redirectionMode = RedirectionMode.Timed;
    private int _time;
    private bool _timedOrBusy;
    private bool _isChanged;
    private bool _isReadOnly;
    private ContactType _contactType;
    /// <summary>
    /// Starts null, unlike the other string fields.
    /// </summary>
    private string _number;
    private bool _canVoicemail;

    #endregion Fields

    #region Properties

    public int SystemId
    {
      get
      {
        return _systemId;
      }
      set
      {
        if (_systemId == value)
        {
          return;
        }

        _systemId = value;
        IsChanged = true;
        // Key is built from SystemId, so bound views are told it changed too.
        OnPropertyChanged(nameof(Key));
        OnPropertyChanged(nameof(SystemId));
      }
    }

    public string Address
    {
      get
      {
        return _address;
      }
      set
      {
        if (string.Equals(_address, value, StringComparison.Ordinal))
        {
          return;
        }

        _address = value;
        IsChanged = true;
        OnPropertyChanged(nameof(Key));
        OnPropertyChanged(nameof(Address));
      }
    }

    /// <summary>
    /// Joins SystemId and Address with an underscore, so 4 and 'dev/door' give '4_dev/door'; the
    /// handler stores view models under this key.
    /// </summary>
    public string Key
    {
      get
      {
        return $@"{SystemId}_{Address}";
      }
    }

    public string Entity
    {
      get
      {
        return _entity;
      }
      set
      {
        if (string.Equals(_entity, value, StringComparison.Ordinal))
        {
          return;
        }

        _entity = value;
        IsChanged = true;
        OnPropertyChanged(nameof(Entity));
      }
    }

    public string Label
    {
      get
      {
        return _label;
      }
      set
      {
        if (string.Equals(_label, value, StringComparison.Ordinal))
        {
          return;
        }

        _label = value;
        IsChanged = true;
        OnPropertyChanged(nameof(Label));
      }
    }

    public string Value
    {
      get
      {
        return _value;
      }

      set
      {
        if (string.Equals(_value, value, StringComparison.Ordinal))
        {
          return;
        }

        _value = value;
        IsChanged = true;
        OnPropertyChanged(nameof(Value));
      }
    }

    public string Target
    {
      get
      {
        return _target;
      }

      set
      {
        if (string.Equals(_target, value, StringComparison.Ordinal))
        {
          return;
        }

        _target = value;
        IsChanged = true;
        // Both computed properties read Target, so they are notified along with it.
        OnPropertyChanged(nameof(HasExternalTarget));
        OnPropertyChanged(nameof(IsValid));
        OnPropertyChanged(nameof(Target));
      }
    }

    /// <summary>
    /// True only for a non-empty target without '/': '0711' is external, while 'dev/door' is not.
    /// </summary>
    public bool HasExternalTarget
    {
      get
      {
        if (string.IsNullOrEmpty(Target))
        {
          return false;
        }

        if (Target.Contains(@"/"))
        {
          return false;
        }

        return true;
      }
    }

    public bool CanVoicemail
    {
      get
      {
        return _canVoicemail;
      }
      set
      {
        if (_canVoicemail == value)
        {
          return;
        }

        _canVoicemail = value;
        IsChanged = true;
        OnPropertyChanged(nameof(IsValid));
        OnPropertyChanged(nameof(CanVoicemail));
      }
    }

    public bool IsVoicemail
    {
      get
      {
        return _isVoicemail;
      }
      set
      {
        if (_isVoicemail == value)
        {
          return;
        }

        _isVoicemail = value;
        IsChanged = true;
        OnPropertyChanged(nameof(IsValid));
        OnPropertyChanged(nameof(IsVoicemail));
      }
    }

    public bool IsActive
    {
      get
      {
        return _isActive;
      }
      set
      {
        if (_isActive == value)
        {
          return;
        }

        _isActive = value;
        // Unlike most setters, this one leaves IsChanged alone, so activation by itself does not
        // mark the model changed.
        OnPropertyChanged(nameof(IsActive));
      }
    }

    public RedirectionMode RedirectionMode
    {
      get
      {
        return _redirectionMode;
      }
      set
      {
        if (_redirectionMode == value)
        {
          return;
        }

        _redirectionMode = value;
        IsChanged = true;
        OnPropertyChanged(nameof(RedirectionMode));
      }
    }

    public int Time
    {
      get
      {
        return _time;
      }
      set
      {
        if (_time == value)
        {
          return;
        }

        _time = value;
        IsChanged = true;
        OnPropertyChanged(nameof(Time));
      }
    }

    public bool TimedOrBusy
    {
      get
      {
        return _timedOrBusy;
      }
      set
      {
        if (_timedOrBusy == value)
        {
          return;
        }

        _timedOrBusy = value;
        IsChanged = true;
        OnPropertyChanged(nameof(TimedOrBusy));
      }
    }

    /// <summary>
    /// Set by most setters, including during parsing; nothing in this class clears it.
    /// </summary>
    public bool IsChanged
    {
      get
      {
        return _isChanged;
      }
      set
      {
        if (_isChanged == value)
        {
          return;
        }

        _isChanged = value;
        OnPropertyChanged(nameof(IsChanged));
      }
    }

    public bool IsReadOnly
    {
      get
      {
        return _isReadOnly;
      }

      set
      {
        if (_isReadOnly == value)
        {
          return;
        }

        _isReadOnly = value;
        IsChanged = true;
        OnPropertyChanged(nameof(IsReadOnly));
      }
    }

    /// <summary>
    /// A voicemail redirection is valid only when the contact allows voicemail; any other
    /// redirection needs a non-empty Target.
    /// </summary>
    public bool IsValid
    {
      get
      {
        if (IsVoicemail)
        {
          return CanVoicemail;
        }

        return !string.IsNullOrEmpty(Target);
      }
    }

    public ContactType ContactType
    {
      get
      {
        return _contactType;
      }

      set
      {
        if (_contactType == value)
        {
          return;
        }

        _contactType = value;
        IsChanged = true;
        OnPropertyChanged(nameof(ContactType));
      }
    }

    public string Number
    {
      get
      {
        return _number;
      }

      set
      {
        if (string.Equals(_number, value, StringComparison.Ordinal))
        {
          return;
        }

        _number = value;
        IsChanged = true;
        OnPropertyChanged(nameof(Number));
      }
    }

    #endregion Properties

    #region INotifyProperties

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion INotifyProperties

    #region Methods

    /// <summary>
    /// Parses 'target,time,flag'. For '100,15,true' with Address 'dev/door' the result is Target
    /// '100', Time 15, Timed, TimedOrBusy true, Entity 'door' and IsActive true.
    /// </summary>
    public void FillPropertiesFromValue()
    {
      // An empty value means no redirection: the target is cleared, the mode is Immediately and
      // the model is inactive.
      if (string.IsNullOrEmpty(Value))
      {
        Target = string.Empty;
        Time = 0;
        IsVoicemail = false;
        RedirectionMode = RedirectionMode.Immediately;
        IsActive = false;
        return;
      }

      var valueSeperated = Value.Split(',');
      // Any other part count, such as '100,5', clears Target and Time and sets Timed, but leaves
      // IsVoicemail, IsActive, TimedOrBusy and Entity as they were.
      if (valueSeperated.Length != 3)
      {
        Target = string.Empty;
        Time = 0;
        RedirectionMode = RedirectionMode.Timed;
        return;
      }

      Target = valueSeperated[0];
      // Compares with Number as it is now, so a caller that sets Number afterwards must parse
      // again to refresh this flag.
      IsVoicemail = Target == Number;
      Time = 0;
      // An unparsable time stays 0 and therefore means Immediately.
      if (int.TryParse(valueSeperated[1], out var time))
      {
        Time = time;
      }

      // A negative time means forward when busy, zero means immediately, and a positive time means
      // after that delay. Only the timed case reads the flag, and an unparsable flag keeps the
      // previous TimedOrBusy.
      if (Time < 0)
      {
        RedirectionMode = RedirectionMode.WhenBusy;
        TimedOrBusy = false;
      }
      else if (Time == 0)
      {
        RedirectionMode = RedirectionMode.Immediately;
        TimedOrBusy = false;
      }
      else
      {
        RedirectionMode = RedirectionMode.Timed;
        if (bool.TryParse(valueSeperated[2], out var timedOrBusy))
        {
          TimedOrBusy = timedOrBusy;
        }
      }

      if (!string.IsNullOrEmpty(Address))
      {
        var address = Address.Split('/');
        // An address without '/' returns here before IsActive is set, leaving IsActive unchanged;
        // an empty Address skips Entity and still activates the model.
        if (address.Length < 2)
        {
          return;
        }

        Entity = address[1];
      }

      IsActive = true;
    }

    /// <summary>
    /// Inverse of the parse: Immediately writes 'T,0,false', WhenBusy writes 'T,-1,true', and any
    /// other mode writes 'T,Time,flag' in lower case, such as '100,15,true'. An empty Target always
    /// gives an empty Value. bool.TryParse ignores case, so the flag parses back, but a Timed model
    /// with Time 0 parses back as Immediately.
    /// </summary>
    public void FillValueFromProperties()
    {
      switch (RedirectionMode)
      {
        case RedirectionMode.Immediately:
          Value = string.IsNullOrEmpty(Target) ? string.Empty : Target + @",0,false";
          break;
        case RedirectionMode.WhenBusy:
          Value = string.IsNullOrEmpty(Target) ? string.Empty : Target + @",-1,true";
          break;
        default:
          Value = string.IsNullOrEmpty(Target) ? string.Empty : $"{Target},{Time},{TimedOrBusy.ToString().ToLowerInvariant()}";
          break;
      }
    }

    /// <summary>
    /// Rounds Time to the nearest of 0, 5, 10, 15 and 20 seconds. Up to 2, including negatives, is
    /// immediate; 3 to 7 is 5; 8 to 12 is 10; 13 to 17 is 15; 18 or more is 20. For example, 7
    /// gives TimeSpanAfter5Seconds.
    /// </summary>
    public TimeSpanType GeTimeSpanTypeFromTime()
    {
      if (Time < 0)
      {
        return TimeSpanType.TimeSpanImmediate;
      }

      if (Time >= 0 && Time <= 2)
      {
        return TimeSpanType.TimeSpanImmediate;
      }

      if (Time >= 3 && Time <= 7)
      {
        return TimeSpanType.TimeSpanAfter5Seconds;
      }

      if (Time >= 8 && Time <= 12)
      {
        return TimeSpanType.TimeSpanAfter10Seconds;
      }

      if (Time >= 13 && Time <= 17)
      {
        return TimeSpanType.TimeSpanAfter15Seconds;
      }

      return TimeSpanType.TimeSpanAfter20Seconds;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// The caller's name is used only when no name is passed, and every call in this class passes
    /// one explicitly.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
