/*
 * Carries a DataSet through the observer pattern. When the subject's Notify runs, each attached
 * DataSetObserver copies the subject's current DataSet and raises UpdateControlsEvent, passing the
 * subject itself in the event arguments. The constructor does not attach the observer; that takes
 * a separate Attach call on the subject.
 */
using System;

using System.Data;

namespace Utils.MTPatterns
{
  public class DataSetSubject : Subject
  {
    private DataSet _ds;

    public DataSet Data
    {
      get { return _ds; }
      set { _ds = value; }
    }
  }

  public class DataSetSubjectEventArgs : EventArgs
  {
    private DataSetSubject _data;

    public DataSetSubject Data
    {
      get { return _data; }
      set { _data = value; }
    }
  }

  public class DataSetObserver : Observer
  {
    private DataSet _ds;
    private DataSetSubject _subjectData;

    private string _name = "";

    public DataSetObserver(DataSetSubject subjectData, string observerName)
    {
      _subjectData = subjectData;
      _name = observerName;
    }

    public delegate void UpdateControlDelegate(object sender, EventArgs e);

    public event UpdateControlDelegate UpdateControlsEvent;

    public override void Update()
    {
      try
      {
        _ds = _subjectData.Data;
        if (UpdateControlsEvent != null)
        {
          DataSetSubjectEventArgs data = new DataSetSubjectEventArgs();
          data.Data = _subjectData;
          // Handlers run synchronously on whichever thread called Notify.
          UpdateControlsEvent(this, data);
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public DataSetSubject Data
    {
      get { return _subjectData; }
      // Replacing the subject here changes what Update reads, but not which subject this observer
      // is attached to.
      set { _subjectData = value; }
    }

    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }
  }

}
