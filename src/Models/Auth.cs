/*
 * Entity for one stored authorisation record: an integer key and its text.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;

namespace CyleRia.Models
{
  public class Auth
  {
    public int id { get; set; }
    public string auth { get; set; }
  }
}
