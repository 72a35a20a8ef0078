/*
 * Serializable payload listing sheets to send, each pairing an id with student input.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SendSheet
{
  [SerializeField]
  public List<SheetToSend> sheets;

  [System.Serializable]
  public class SheetToSend
  {
    public string id;
    public Sheet.SheetStudentInput student_input;
  }
}
