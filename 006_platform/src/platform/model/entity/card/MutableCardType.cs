/*
 * Writable mapping onto the same card_types table as CardType, covering the name, rule text and
 * asset ids, and saved through its own dao.
 */
using System.Text;

using java.lang;
using java.util;
using System.Collections.Generic;

using javax.persistence;

namespace platform.model.entity.card
{
    [Entity]
    [Table("card_types")]
    public class MutableCardType : BaseEntity<long?>
    {
        private static Dao<MutableCardType, long?> dao = new Dao<MutableCardType, long?>();

        /// <summary>
        /// Generated on save and null before that on a newly constructed instance.
        /// </summary>
        [Id, GeneratedValue]
        private long? id;

        [Basic(optional = false)]
        public string name;

		private string rules;

		[Column("card_image_id")]
		public long? cardImage;
		
		[Column("animation_preview_image_id")]
		public long? animationPreviewImage;
		
		[Column("animation_preview_info")]
		public string animationPreviewInfo;

		[Column("animation_bundle_id")]
		public long? animationBundle;

        public static List<MutableCardType> All()
        {
            return dao.FindAll();
        }

        public MutableCardType()
        {
        }

        public MutableCardType(long? id)
        {
            this.id = id;
        }

        public override long? Id()
        {
            return id;
        }

        public long? GetCardImageId()
        {
            return cardImage;
        }

        public void SetCardImage(Image img)
        {
            // The image must already be saved: a null id throws AssertionError instead of storing
            // a null reference. The two setters below follow the same rule.
            if (img.Id() == null) throw new AssertionError("Image must be saved before setting");
            this.cardImage = img.Id();
        }
        public void SetAnimationPreviewImage(Image img)
        {
            if (img.Id() == null) throw new AssertionError("Image must be saved before setting");
            this.animationPreviewImage = img.Id();
        }

        public void SetAnimationBundle(AnimationBundle animationBundle)
        {
            if (animationBundle.Id() == null) throw new AssertionError("AnimationBundle must be saved before setting");
            this.animationBundle = animationBundle.Id();
        }

        public void SetRules(List<string> ruleSet)
        {
            // Joins rule strings with commas and no spaces, so ["A", "B(1)"] gives "A,B(1)" and an
            // empty list gives an empty string. Nothing is persisted until Save is called.
            var sb = new StringBuilder();
            for (int i = 0; i < ruleSet.Count; i++)
            {
                sb.Append(ruleSet[i]);
                if (i != ruleSet.Count - 1)
                    sb.Append(",");
            }
            rules = sb.ToString();
        }

        public void Save()
        {
            dao.Save(this);
        }
    }
}
