/*
 * A Subject keeps its attached observers in a list, and Notify calls Update on each one in attach
 * order; an observer attached twice is updated twice.
 */
using System.Collections.Generic;

namespace Utils.MTPatterns
{
  public abstract class Subject
  {
    private System.Collections.ArrayList observers = new System.Collections.ArrayList();

    public void Attach(Observer observer)
    {
      observers.Add(observer);
    }

    public void Detach(Observer observer)
    {
      observers.Remove(observer);
    }

    public void Notify()
    {
      foreach (Observer o in observers)
      {
        o.Update();
      }
    }
  }
  

  public abstract class Observer
  {
    public abstract void Update();
  }

}
