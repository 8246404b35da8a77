/*
 * Holds the email and password that the sign-in and register forms bind to, with the messages
 * shown when a field is empty or the email is malformed.
 */
using System.ComponentModel.DataAnnotations;

namespace BriviRio.Models;

/// <summary>What the sign-in and register forms ask for.</summary>
public class Credentials
{
    [Required(ErrorMessage = "Please enter your email address."), EmailAddress(ErrorMessage = "Please enter a valid email address.")]
    public string Email { get; set; } = "";

    [Required(ErrorMessage = "Please enter your password.")]
    public string Password { get; set; } = "";
}
