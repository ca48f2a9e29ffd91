/*
 * Shop category identified by a numeric id, with a display description; equality and hashing use
 * the id alone, so two categories with the same id but different descriptions compare equal.
 */
namespace Yandex.Money.API.DTO
	{
    public class ShopsCategory : System.IEquatable<ShopsCategory>{
        /// <summary>
        ///                  Идентификатор категории магазинов
        /// </summary>
        public int CategorytId{ get; set; }

        /// <summary>
        /// Название категории
        /// </summary>
        public string Description{ get; set; }

        /// <summary>
        /// Equality implementation
        /// </summary>
        public bool Equals(ShopsCategory other){
            if (ReferenceEquals(other, null))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Description is ignored here, which matches GetHashCode below; a null argument gives
            // false.
            return CategorytId.Equals(other.CategorytId);
        }

        public override int GetHashCode(){
            return CategorytId.GetHashCode();
        }

        public override string ToString(){
            return string.Format("CategorytId = {0}, Description = {1}", CategorytId, Description);
        }
    }
	}
