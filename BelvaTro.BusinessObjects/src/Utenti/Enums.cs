/*
 * Result codes for password checks. In all three enums 0 means success and 1 means the user was
 * not found.
 */
namespace BelvaTro.BusinessObjects.Utenti
{
	public enum ValidaPasswordEnum
	{
		PasswordCorretta = 0,
		UserNotFound = 1,
		PasswordErrata = 2,
	}

	public enum CheckPasswordEnum
	{
		PasswordValida = 0,
		UserNotFound = 1,
		PasswordUsata = 2,
		RequisitiMinimi = 3,
		NomeUtente = 4,
		PasswordErrata = 5,
	}

	public enum StatoPassword
	{
		PasswordValida = 0,
		UserNotFound = 1,
		FirstLogOn = 2,
		PasswordScaduta = 3,
		ToReset = 4,
	}
}
