/*
 * Stand-in for VanMail.dll (the mail library the program's feedback page calls through
 * DllImport("VanMail.dll"): Login, SetAddress, RemoveAllAffix, AddAffixPath, SetMail, Send).
 * It sends nothing and opens no connection: logging in to a mail server always fails, and so
 * does sending. What the program sets (addresses, mail, attachments) is only counted until the
 * next mail. Built as libVanMail.so beside the program, which is the name Mono looks for.
 */

static int addressSet;
static int mailSet;
static int attachmentCount;

/* Logs in to the mail server: there is none, so it fails (-1). */
int Login(const void *mailServer, const void *userName, const void *password, int port)
{
	(void)mailServer;
	(void)userName;
	(void)password;
	(void)port;
	addressSet = 0;
	mailSet = 0;
	attachmentCount = 0;
	return -1;
}

void SetAddress(const void *userMail, const void *cbsMail)
{
	addressSet = userMail != 0 && cbsMail != 0;
}

void RemoveAllAffix(void)
{
	attachmentCount = 0;
}

/* Adds an attachment; returns a Windows BOOL (non-zero for true). */
int AddAffixPath(const void *affixPath)
{
	if (affixPath == 0)
		return 0;
	attachmentCount++;
	return 1;
}

void SetMail(const void *subject, const void *content)
{
	mailSet = subject != 0 || content != 0;
}

/* Sends the mail: nothing is sent, so it fails (-1). */
int Send(void)
{
	return -1;
}
