/*
 * Plain data holder for one contact: numeric id, name, phone and email.
 */
namespace Communication
{
    public class Contact
    {
        public int contactid;
        public string name;
        public string phone;
        public string email;
        public Contact()
        {

        }
    };
}
