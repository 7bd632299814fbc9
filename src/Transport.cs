/*
 * Public methods move the scene between stages by turning fixed sets of objects on or off; the two
 * camera moves also call fade to black and then fade from black.
 */
using UnityEngine;

    public class Transport : MonoBehaviour {

    public GameObject Camera;
    public FadeManager Fade;

    public GameObject VO2;
    public GameObject VO1;
    public GameObject area1;
    public GameObject area2;
    public GameObject area3;
    public GameObject king2;
    public GameObject Grass;
    public GameObject questions;
    // Use this for initialization
    void Start () {
       
    }
	
	// Update is called once per frame
	void Update () {
	}

    /// <summary>
    /// Puts the camera at a fixed local position with identity rotation, then swaps VO1 and area1
    /// for VO2 and area2.
    /// </summary>
    public void CameraTransfere()
    { 
        Camera.transform.localPosition = new Vector3(-84.5f, 3.77f, -257.5f);
        Camera.transform.localRotation = Quaternion.identity;
        VO2.SetActive(true);
        VO1.SetActive(false);
        area1.SetActive(false);
        area2.SetActive(true);
        // Both fades are called back to back; how they play depends on FadeManager.
        Fade.FadeToBlack();
        Fade.FadeFromBlack();
    }

    public void CameraTransfere2()
    {
        // Turns on the camera's Animator component and moves from area2 to area3.
        Camera.GetComponent<Animator>().enabled = true;
        area2.SetActive(false);
        area3.SetActive(true);
        Fade.FadeToBlack();
        Fade.FadeFromBlack();
    }

    public void EnableGrass()
    {
        Grass.SetActive(true);
        king2.GetComponent<Animator>().enabled = true;
        
    }

    public void EnableQuestions() {
        questions.SetActive(true);
    }
}
